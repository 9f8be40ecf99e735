namespace XmlTester
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
    }
}
