/*
 * Builds and styles the ADO.NET tables behind the program's grids: a shared table of saved
 * expressions, plus per-instance tables for XPath results, regex matches, node attributes, XML
 * errors, XSLT parameters and schema listings. The expression table lives in a static DataSet, so
 * every ExpressionHandler reads and writes the same rows, and each instance stores its computed
 * values in one of four column slots picked by flex.InstancePosition. SetupVariablesDataSet, or
 * ImportExpression followed by InitialiseViewFromDatatable, must run before any member that
 * touches that table. Add and UpdateExpression write rows, and VariableGroupsList derives the
 * group picker list from them. The Style methods hide, label and size grid columns by fixed index,
 * so they depend on the exact column order that the Create and Initialise methods build.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;

namespace FlexPath
{
    public class ExpressionHandler
    {
        /// <summary>
        /// Static, so one expression table and its rows are shared by every instance. It stays null
        /// until the first SetupVariablesDataSet call, and ImportExpression replaces its only table
        /// in place.
        /// </summary>
        private static DataSet dsExpression = null;
        /// <summary>
        /// Unfiltered view over current rows, sorted by name. SetupVariablesDataSet,
        /// InitialiseExpressionDataSet and InitialiseViewFromDatatable rebuild it, and
        /// ChangeDataSet binds it for the variable list.
        /// </summary>
        DataView variablesView = null;
        private DataSet dsResult;
        System.Data.DataSet dsRegexResult;
        System.Data.DataSet dsAttribute;
        /// <summary>
        /// Raw selected group. It is read through GroupName, which maps the "(All Groups)"
        /// pseudo-group to "global", while MoveToNextGroup compares this raw value.
        /// </summary>
        string groupName;
        
        /// <summary>
        /// Supplies InstancePosition, the 0-based slot that picks which value, text position and
        /// count columns this instance reads and writes. The expression table has four slots, so
        /// only 0 to 3 stay inside their own column groups.
        /// </summary>
        SlimFlex flex;
        /// <summary>
        /// Last grid kind chosen by ChangeDataSet or through TypeOfGrid; StyleGenericGrid restyles
        /// according to it.
        /// </summary>
        ExpressionHandler.ResultListEnum gridType;

        /// <summary>
        /// Set through NewGroupName. VariableGroupsList lists this name even when no row uses it
        /// yet, and records its position.
        /// </summary>
        string newGroupName;
        /// <summary>
        /// Refreshed on each VariableGroupsList read: true when any row sits in the "Recycle Bin"
        /// group.
        /// </summary>
        bool isBinFull = false;
        /// <summary>
        /// Numeric suffix for auto-named expressions such as "Name1". Add bumps it on each insert
        /// attempt; NewExpressionGroup and InitialiseViewFromDatatable reset it to 1.
        /// </summary>
        int expressionCounter = 1;
        
        /// <summary>
        /// Together with expGroupOffset this forms names like "2a" in NewExpressionGroup. The
        /// offset is only ever set to 0 in this class, so the letter is 'a'.
        /// </summary>
        int expGroupCounter = 1;
        int expGroupOffset = 0;
        /// <summary>
        /// Each ControlVariableColumnVisibility call XORs in the flags it handles, flipping the bit
        /// whether the column is being shown or hidden.
        /// </summary>
        XmlTester.XmlForm.ExpressionTableFlags currentColumnState
            = XmlTester.XmlForm.ExpressionTableFlags.None;
        /// <summary>
        /// InitialiseXmlErrorTable creates this on first use; after that it is cleared and reused
        /// rather than replaced.
        /// </summary>
        System.Data.DataTable dtErrorList;
        /// <summary>
        /// Index of newGroupName in the last list that VariableGroupsList built, or -1 when that
        /// name is unset or absent.
        /// </summary>
        int newGroupListIndex = 0;

        /// <summary>
        /// Picks the table that ChangeDataSet binds. VariableList binds the variables view and
        /// leaves gridType unchanged.
        /// </summary>
        public enum ResultListEnum
        {
            XPathResult = 0,
            XPathExpression,
            RegexResult,
            VariableList
        }
        #region Style Columns

        /// <summary>
        /// Holds the single "Result" table built in the constructor.
        /// </summary>
        public DataSet DsResult
        { get { return dsResult; } }

        /// <summary>
        /// Builds the result, regex and attribute tables for this instance only. The shared
        /// expression table is not touched here, so SetupVariablesDataSet must still run before any
        /// expression member is used.
        /// </summary>
        public ExpressionHandler( SlimFlex fInstance )
        {
            flex = fInstance;
            CreateResultTable();
            CreateRegexResultTable();
            CreateAttributeTable();
        }

        /// <summary>
        /// Selects the "global" group. On first use it then creates the shared expression table; if
        /// another instance already created it, it only builds this instance's sorted view over the
        /// existing table.
        /// </summary>
        public void SetupVariablesDataSet()
        {
            groupName = "global";

            if ( dsExpression == null )
            {
                InitialiseExpressionDataSet();
            }
            else
            {
                variablesView = new DataView( dsExpression.Tables[0], "", "name", DataViewRowState.CurrentRows );
            }
        }

        /// <summary>
        /// Defines the nine base columns at indices 0 to 8 (isvariable, name, group,
        /// fullexpression, recentvalue, context, comment, textStart, textLength) and appends the
        /// twenty slot columns. It then keys the table on (name, group) and builds the name-sorted
        /// view. Every fixed index used by UpdateExpression and by the grid styling relies on this
        /// exact order.
        /// </summary>
        void InitialiseExpressionDataSet()
        {
            DataTable dtExpression;
            DataColumn dcExpressionItem;

            DataColumn[] dcPrimaryKeys = new DataColumn[2];

            dsExpression = new DataSet();

            dtExpression = dsExpression.Tables.Add( "Expression" );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "isvariable";
            dcExpressionItem.DataType = typeof( bool );
            dcExpressionItem.Caption = "Fn";

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "name";
            dcExpressionItem.Caption = "Name";
            dcExpressionItem.DataType = typeof( String );
            // Name and group together form the key, so a name may appear once per group. A second
            // row with the same pair makes Rows.Add throw, and Add relies on that to detect
            // clashes.
            dcPrimaryKeys[0] = dcExpressionItem;

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "group";
            dcExpressionItem.Caption = "Group";
            dcExpressionItem.DataType = typeof( String );
            dcPrimaryKeys[1] = dcExpressionItem;
            
            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "fullexpression";
            dcExpressionItem.Caption = "Expression";
            dcExpressionItem.DataType = typeof( String );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "recentvalue";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( String );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "context";
            dcExpressionItem.Caption = "Context";
            dcExpressionItem.DataType = typeof( String );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "comment";
            dcExpressionItem.Caption = "Comment";
            dcExpressionItem.DataType = typeof( String );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "textStart";
            dcExpressionItem.Caption = "TextStart";
            dcExpressionItem.DataType = typeof( int );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "textLength";
            dcExpressionItem.Caption = "TextLength";
            dcExpressionItem.DataType = typeof( int );

            // Appends columns 9 to 28, giving the 29 values that Add's object array and the style
            // loops assume.
            AddExtensionColumns( ref dtExpression );

            dtExpression.PrimaryKey = dcPrimaryKeys;

            variablesView = new DataView( dsExpression.Tables[0], "", "name", DataViewRowState.CurrentRows );
        }

        /// <summary>
        /// Appends four slots of per-instance results: cached values at 9 to 12, start/length pairs
        /// at 13 to 20, URIs at 21 to 24 and item counts at 25 to 28. Slot n therefore uses columns
        /// 9+n, 13+2n, 14+2n and 25+n, which is how UpdateExpression and the grid styling address
        /// them.
        /// </summary>
        static void AddExtensionColumns( ref DataTable dtExpression )
        {
            DataColumn dcExpressionItem;

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "recentvalue0";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "recentvalue1";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "recentvalue2";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );

            dcExpressionItem = dtExpression.Columns.Add();
            dcExpressionItem.ColumnName = "recentvalue3";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textStart0";
            dcExpressionItem.Caption = "TextStart";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textLength0";
            dcExpressionItem.Caption = "TextLength";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textStart1";
            dcExpressionItem.Caption = "TextStart";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textLength1";
            dcExpressionItem.Caption = "TextLength";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textStart2";
            dcExpressionItem.Caption = "TextStart";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textLength2";
            dcExpressionItem.Caption = "TextLength";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textStart3";
            dcExpressionItem.Caption = "TextStart";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "textLength3";
            dcExpressionItem.Caption = "TextLength";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );


            // These URI columns sit at indices 21 to 24. Every style method in this class leaves
            // them hidden.
            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "recenturi0";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "recenturi1";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "recenturi2";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "recenturi3";
            dcExpressionItem.Caption = "Cache";
            dcExpressionItem.DataType = typeof( string );
            dtExpression.Columns.Add( dcExpressionItem );

            // Count columns are numbered from 1, so slot n's count is itemCount(n+1) at index
            // 25+n. For slot 0 that is itemCount1 at 25.
            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "itemCount1";
            dcExpressionItem.Caption = "Items";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "itemCount2";
            dcExpressionItem.Caption = "Items";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "itemCount3";
            dcExpressionItem.Caption = "Items";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

            dcExpressionItem = new DataColumn();
            dcExpressionItem.ColumnName = "itemCount4";
            dcExpressionItem.Caption = "Items";
            dcExpressionItem.DataType = typeof( int );
            dtExpression.Columns.Add( dcExpressionItem );

        }

        /// <summary>
        /// Swaps the shared table for dtXpath, which becomes the only table at Tables[0]. It
        /// requires dsExpression to exist, and dtXpath must follow the 29-column layout, because
        /// everything else indexes by position. Tables.Add throws if dtXpath already belongs to
        /// another DataSet; the set is then left with no table, which ExpressionTable reports as
        /// null. Until InitialiseViewFromDatatable rebuilds it, the old view still points at the
        /// removed table.
        /// </summary>
        public static void ImportExpression( DataTable dtXpath )
        {
            dsExpression.Tables.Remove( "Expression" );
            dsExpression.Tables.Add( dtXpath );  //table name is still Expression, due to exportable functions
        }

        /// <summary>
        /// StyleGenericGrid reads this to choose a styling routine. It is set directly or by
        /// ChangeDataSet.
        /// </summary>
        public ExpressionHandler.ResultListEnum TypeOfGrid
        {
            get
            {
                return gridType;
            }
            set
            {
                gridType = value;
            }
        }

        /// <summary>
        /// Binds dgv to the table for listType and applies that table's styling and colours. The
        /// expression case shows the shared table, so edits made through that grid change rows seen
        /// by every instance. The variable case binds the sorted view without styling and leaves
        /// that to StyleVariableGrid.
        /// </summary>
        public void ChangeDataSet( DataGridView dgv, ExpressionHandler.ResultListEnum listType )
        {
            if ( listType != ExpressionHandler.ResultListEnum.VariableList )
            {
                gridType = listType;
            }
            switch ( listType )
            {
                case ExpressionHandler.ResultListEnum.XPathResult:
                    dgv.DataSource = dsResult.Tables[0];
                    StyleResultGrid( dgv );
                    // Column 0 is indexed below, so the colours are only applied once the grid has
                    // columns, matching StyleResultGrid's own early return.
                    if ( dgv.ColumnCount > 0 )
                    {
                        dgv.BackgroundColor = RtfFormatter.XpResultsBackground;
                        dgv.Columns[0].DefaultCellStyle.BackColor = Color.FromArgb( 230, 243, 255 );
                        dgv.Columns[0].DefaultCellStyle.SelectionBackColor = Color.FromArgb( 200, 213, 225 );
                        dgv.DefaultCellStyle.BackColor = RtfFormatter.XpResultsBackground;
                        dgv.ForeColor = Color.Black;
                    }
                    break;
                case ExpressionHandler.ResultListEnum.XPathExpression:
                    // Binding the shared table gives the 29 columns that StyleGrid indexes.
                    dgv.DataSource = dsExpression.Tables[0];
                    StyleGrid( dgv );
                    dgv.BackgroundColor = RtfFormatter.XpExpressonBackground;
                    dgv.DefaultCellStyle.BackColor = RtfFormatter.XpExpressonBackground;
                    break;
                case ExpressionHandler.ResultListEnum.RegexResult:
                    dgv.DataSource = dsRegexResult.Tables[0];
                    dgv.BackgroundColor = Color.FromArgb( 238, 241, 243 );
                    dgv.DefaultCellStyle.BackColor = dgv.BackgroundColor;
                    dgv.ForeColor = Color.Black;
                    StyleRegexResultGrid( dgv );
                    break;
                case ExpressionHandler.ResultListEnum.VariableList:
                    dgv.DataSource = VariablesDataView;
                    break;
            }
        }

        /// <summary>
        /// Result grid styling with the stretched-layout choice, plus the results background and
        /// black text.
        /// </summary>
        public void StyleResultsGridNew(
            DataGridView dgv,
            bool isStretched )
        {
            StyleResultGrid( dgv, isStretched );
            dgv.BackgroundColor = RtfFormatter.XpResultsBackground;
            dgv.DefaultCellStyle.BackColor = RtfFormatter.XpResultsBackground;
            dgv.ForeColor = Color.Black;
        }

        /// <summary>
        /// Shows or hides only the columns whose flags are set in columnFlags and leaves all others
        /// as they are. Indices follow the expression table: 2 group, 3 expression, 5 context, 6
        /// comment, 9+slot value and 25+slot count. The second-value pair is handled only for slot
        /// 1.
        /// </summary>
        public void ControlVariableColumnVisibility(
            DataGridView variableGrid,
            XmlTester.XmlForm.ExpressionTableFlags columnFlags,
            bool makeVisible,
            bool forInput )
        {
            if ( variableGrid.ColumnCount < 3 )
            {
                return;
            }
            DataGridViewColumn dc;
            string headerValue;

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Expression ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Expression )
            {
                dc = variableGrid.Columns[3];
                currentColumnState ^=
                    XmlTester.XmlForm.ExpressionTableFlags.Expression;
                if ( makeVisible )
                {
                    dc.ReadOnly = true;
                    headerValue = "Expression";
                    dc.FillWeight = 30;
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    dc.MinimumWidth = 80;
                    // StyleColumn resets FillWeight to 25 and AutoSizeMode to Fill, so the weight
                    // of 30 set above does not survive; only settings made after the call last.
                    StyleColumn( dc, headerValue );
                    dc.Visible = true;
                }
                else
                {
                    dc.Visible = false;
                }
            }

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Context ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Context )
            {
                dc = variableGrid.Columns[5];
                currentColumnState ^=
                    XmlTester.XmlForm.ExpressionTableFlags.Context;
                if ( makeVisible )
                {
                    dc.ReadOnly = true;
                    headerValue = "Context";
                    dc.MinimumWidth = 70;
                    // StyleColumn and the next line overwrite this header-based sizing, so the
                    // context column ends up filling at weight 30.
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
                    StyleColumn( dc, headerValue );
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    dc.FillWeight = 30;
                    dc.Visible = true;
                }
                else
                {
                    dc.Visible = false;
                }
            }

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Comment ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Comment )
            {
                dc = variableGrid.Columns[6];
                currentColumnState ^=
                    XmlTester.XmlForm.ExpressionTableFlags.Comment;
                if ( makeVisible )
                {
                    dc.ReadOnly = false;
                    headerValue = "Comment";
                    StyleColumn( dc, headerValue );
                    dc.Visible = true;
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    dc.MinimumWidth = 60;
                    dc.FillWeight = 30;
                    dc.Width = Math.Max( 20, dc.MinimumWidth ); // .NET raises it to the minimum, Mono throws
                }
                else
                {
                    dc.Visible = false;
                }
            }

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Group ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Group )
            {
                dc = variableGrid.Columns[2];
                currentColumnState ^=
                    XmlTester.XmlForm.ExpressionTableFlags.Group;
                if ( makeVisible )
                {
                    dc.ReadOnly = false;
                    headerValue = "Group";
                    StyleColumn( dc, headerValue );
                    dc.Visible = true;
                    dc.MinimumWidth = 70;
                    dc.FillWeight = 20;
                }
                else
                {
                    dc.Visible = false;
                }
            }

            // Pairs slot 1's value with the next slot's value as a second column. With
            // InstancePosition 1 the main value is column 10 (recentvalue1) and the second value
            // is column 11 (recentvalue2).
            if ( ( ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Value2in ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Value2in ) ||
                ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Value2out ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Value2out ) ) && flex.InstancePosition == 1 )
            {
                dc = variableGrid.Columns[9 + flex.InstancePosition + 1];
                if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Value2in ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Value2in )
                {
                    headerValue = "Value 2: Input";
                }
                else
                {
                    headerValue = "Value 2: Output";
                }
                // While the pair is shown, the main value header reads value 1 input or output
                // according to forInput; hiding the pair restores the plain "Value" header.
                string headerValueOfValueColumn = "";
                if ( makeVisible )
                {
                    if ( forInput )
                    {
                        headerValueOfValueColumn = "Value 1: Input";
                    }
                    else
                    {
                        headerValueOfValueColumn = "Value 1: Output";
                    }
                }
                else
                {
                    headerValueOfValueColumn = "Value";
                }
                if ( makeVisible )
                {
                    dc.ReadOnly = false;
                    StyleColumn( dc, headerValue );
                    dc.Visible = true;
                    dc.FillWeight = 30;
                    dc.MinimumWidth = 70;
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    variableGrid.Columns[9 + flex.InstancePosition].HeaderText = headerValueOfValueColumn;
                }
                else
                {
                    dc.Visible = false;
                    variableGrid.Columns[9 + flex.InstancePosition].HeaderText = headerValueOfValueColumn;
                }
                // Second count column: 25 + 1 + 1 = 27 (itemCount3) for slot 1, beside the main
                // count at 26.
                dc = variableGrid.Columns[25 + flex.InstancePosition + 1];
                if ( makeVisible )
                {
                    dc.ReadOnly = true;
                    dc.HeaderText = "#2";
                    dc.Visible = true;
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    dc.Width = 27;
                    dc.MinimumWidth = 27;
                }
                else
                {
                    dc.Visible = false;
                }
            }
        }

        /// <summary>
        /// Resets the variable grid to the layout chosen by columnFlags. It hides columns 0 to 28,
        /// shows the flagged ones, always shows the name column and this slot's count column, and
        /// sorts rows by name. Layout is suspended around the changes. The grid must carry all 29
        /// expression columns, since indices up to 28 are used.
        /// </summary>
        public void StyleVariableGrid(
            DataGridView variableGrid,
            XmlTester.XmlForm.ExpressionTableFlags columnFlags )
        {
            if ( variableGrid.ColumnCount == 0 )
            {
                return;
            }
            variableGrid.SuspendLayout();

            DataGridViewColumn dc;
            string headerValue;
            // Hiding every column first means a flag missing from columnFlags leaves its column
            // hidden, even if an earlier call showed it.
            for ( int i = 0; i < 29; i++ )
            {
                variableGrid.Columns[i].Visible = false;
            }


            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Value ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Value )
            {
                // The slot value, e.g. column 9 (recentvalue0) for InstancePosition 0, or 11
                // (recentvalue2) for 2.
                dc = variableGrid.Columns[9 + flex.InstancePosition];
                dc.ReadOnly = true;
                headerValue = "Value";
                StyleColumn( dc, headerValue );
                dc.Visible = true;
                dc.FillWeight = 30;
                dc.MinimumWidth = 70;
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Expression ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Expression )
            {
                dc = variableGrid.Columns[3];
                dc.ReadOnly = true;
                headerValue = "Expression";
                dc.FillWeight = 30;
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dc.MinimumWidth = 80;
                StyleColumn( dc, headerValue );
                dc.Visible = true;
            }

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Context ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Context )
            {
                dc = variableGrid.Columns[5];
                dc.ReadOnly = true;
                headerValue = "Context";
                dc.MinimumWidth = 70;
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
                StyleColumn( dc, headerValue );
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dc.FillWeight = 30;
                dc.Visible = true;
            }


            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Comment ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Comment )
            {
                dc = variableGrid.Columns[6];
                dc.ReadOnly = false;
                headerValue = "Comment";
                StyleColumn( dc, headerValue );
                dc.Visible = true;
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dc.MinimumWidth = 60;
                dc.FillWeight = 30;
                dc.Width = Math.Max( 20, dc.MinimumWidth ); // .NET raises it to the minimum, Mono throws
            }

            if ( ( columnFlags & XmlTester.XmlForm.ExpressionTableFlags.Group ) ==
                XmlTester.XmlForm.ExpressionTableFlags.Group )
            {
                dc = variableGrid.Columns[2];
                dc.ReadOnly = false;
                headerValue = "Group";
                StyleColumn( dc, headerValue );
                dc.Visible = true;
                dc.MinimumWidth = 70;
                dc.FillWeight = 20;
            }

            // Count column for this slot, e.g. 25 (itemCount1) for InstancePosition 0, kept at a
            // fixed narrow width.
            dc = variableGrid.Columns[25 + flex.InstancePosition];
            dc.ReadOnly = true;
            dc.HeaderText = "#";
            dc.Visible = true;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dc.Width = 27;
            dc.MinimumWidth = 27;

            // The name column is shown and left editable for every flag combination; it is half of
            // the row key.
            dc = variableGrid.Columns[1];
            dc.Visible = true;
            dc.HeaderText = "Name";
            dc.ReadOnly = false;
            dc.MinimumWidth = 70;
            dc.Width = 70;
            dc.FillWeight = 20;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            variableGrid.Sort( dc, ListSortDirection.Ascending );
            StyleDataGridHeaders( variableGrid );
            variableGrid.ResumeLayout();
        }

        /// <summary>
        /// Shared header step. It also forces FillWeight 25, Fill sizing and visibility, so callers
        /// must set any other weight or sizing after calling it.
        /// </summary>
        private static void StyleColumn( DataGridViewColumn dc, string headerValue )
        {
            dc.HeaderText = headerValue;
            dc.FillWeight = 25;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;
        }

        /// <summary>
        /// Lays out the full expression grid: hides the base and slot value columns, then re-shows
        /// the one cached value column for this instance. The grid must be bound to the 29
        /// expression columns in table order.
        /// </summary>
        public void StyleGrid( DataGridView datagrid )
        {
            DataGridViewColumn dc;
            // Hide some tables
            for ( int i = 7; i < 29; i++ )
            {
                // This hides 7 to 28, including every slot column. Column 9+slot is shown again
                // below, so this loop must run first.
                datagrid.Columns[i].Visible = false;
            }
            // The base recentvalue column also stays hidden; the cache shown is the slot column.
            datagrid.Columns[4].Visible = false;


            // Column 0 is the boolean isvariable flag, headed "$".
            dc = datagrid.Columns[0];
            dc.Visible = true;
            dc.HeaderText = "$";
            dc.Width = 23;

            dc = datagrid.Columns[1];
            dc.HeaderText = "Name";
            dc.ReadOnly = false;
            dc.FillWeight = 15;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;

            dc = datagrid.Columns[2];
            dc.HeaderText = "Group";
            dc.ReadOnly = false;
            dc.FillWeight = 15;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;

            dc = datagrid.Columns[3];
            dc.HeaderText = "Expression";
            dc.ReadOnly = true;
            dc.FillWeight = 30;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;

            // The slot cache, e.g. column 10 (recentvalue1) when InstancePosition is 1.
            dc = datagrid.Columns[9 + flex.InstancePosition];
            dc.Visible = true;
            dc.HeaderText = "Cache";
            dc.ReadOnly = true;
            dc.FillWeight = 25;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;

            dc = datagrid.Columns[5];
            dc.HeaderText = "Context";
            dc.ReadOnly = true;
            dc.FillWeight = 20;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;

            dc = datagrid.Columns[6];
            dc.HeaderText = "Comment";
            dc.ReadOnly = false;
            dc.FillWeight = 40;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;


        }

        #endregion

        #region Find and manipulate

        /// <summary>
        /// Attribute table built in the constructor; StyleAttributesGrid expects its seven-column
        /// layout.
        /// </summary>
        public DataTable AttributeTable
        {
            get { return dsAttribute.Tables[0]; }
        }


        /// <summary>
        /// Null-safe access to the shared table. It returns null before setup and null if an import
        /// left the set with no table.
        /// </summary>
        public DataTable ExpressionTable
        {
            get
            {
                if ( dsExpression == null )
                {
                    return null;
                }
                if ( dsExpression.Tables.Count == 0 )
                {
                    return null;
                }
                return dsExpression.Tables[0];
            }
        }

        /// <summary>
        /// Null until SetupVariablesDataSet has run.
        /// </summary>
        public static DataTable StaticExpressionTable
        {
            get { return dsExpression == null ? null : dsExpression.Tables[0]; }
        }

        /// <summary>
        /// Result table from the constructor, never null once the object exists.
        /// </summary>
        public DataTable ResultTable
        {
            get { return dsResult.Tables[0]; }

        }

        public DataTable RegexResultTable
        {
            get { return dsRegexResult.Tables[0]; }
        }

        public DataView VariablesDataView
        {
            get { return variablesView; }
        }

        /// <summary>
        /// Rebuilds the view over the current Tables[0] and restarts both name counters at 1. It
        /// must follow ImportExpression, because the old view keeps the replaced table.
        /// </summary>
        public void InitialiseViewFromDatatable()
        {
            variablesView = new DataView( dsExpression.Tables[0], "", "name", DataViewRowState.CurrentRows );
            expressionCounter = 1;
            expGroupCounter = 1;
        }

        /// <summary>
        /// Only VariableGroupsList reads this, and it never clears it. The name stays in the list
        /// on later reads until it is set to null or empty.
        /// </summary>
        public string NewGroupName
        {
            set { newGroupName = value; }
        }

        /// <summary>
        /// The same list as VariableGroupsList, copied into an array. Each read rebuilds the list,
        /// so it also refreshes BinIsFull and NewGroupListIndex.
        /// </summary>
        public Object[] VariableGroupsList2
        {
            get
            {
                ArrayList alGroupList = VariableGroupsList;
                Object[] arrGroups = new Object[alGroupList.Count];
                alGroupList.CopyTo( arrGroups );
                return arrGroups;
            }
        }

        /// <summary>
        /// Builds the group picker list: distinct non-empty group names from the shared rows, plus
        /// newGroupName and "global", sorted. "(All Groups)" then goes first and "Recycle Bin"
        /// last. For example, rows in "b" and "a" with newGroupName "c" give (All Groups), a, b, c,
        /// global, Recycle Bin, and NewGroupListIndex 3. Each read also resets and then sets
        /// isBinFull.
        /// </summary>
        public ArrayList VariableGroupsList
        {
            get
            {
                isBinFull = false;
                ArrayList alFilteredGroupName = new ArrayList( 20 );
                try
                {
                    foreach ( DataRow dr in dsExpression.Tables[0].Rows )
                    {
                        // A DBNull group converts to an empty string, which the check below drops.
                        if ( !alFilteredGroupName.Contains( dr.ItemArray[2] ) )
                        {
                            // Bin rows are left out of the sorted groups, because the bin entry is
                            // appended last anyway.
                            if ( dr.ItemArray[2].ToString() == "Recycle Bin" )
                            {
                                isBinFull = true;
                                continue;
                            }
                            string groupName = dr.ItemArray[2].ToString();
                            if ( ( !alFilteredGroupName.Contains( groupName ) ) && ( groupName != null ) && groupName != "" )
                            {
                                alFilteredGroupName.Add( groupName );
                            }
                        }
                    }

                    string GroupNameToInsert = newGroupName;
                    if ( GroupNameToInsert != null && GroupNameToInsert != "" )
                    {
                        if ( !alFilteredGroupName.Contains( GroupNameToInsert ) )
                        {
                            alFilteredGroupName.Add( GroupNameToInsert );
                        }
                    }
                    if ( !alFilteredGroupName.Contains( "global" ) )
                    {
                        alFilteredGroupName.Add( "global" );
                    }
                    alFilteredGroupName.Sort();
                    alFilteredGroupName.Insert( 0, "(All Groups)" );
                    alFilteredGroupName.Add( "Recycle Bin" );

                    // IndexOf finds no entry for a null or empty newGroupName, so the index is
                    // then -1.
                    newGroupListIndex = alFilteredGroupName.IndexOf( GroupNameToInsert );

                    return alFilteredGroupName;
                }
                catch
                {
                    // Any failure returns the list as built up to that point. When the shared set
                    // does not exist yet, that list is empty.
                    return alFilteredGroupName;
                }
            }
        }

        public int NewGroupListIndex
        {
            get
            {
                return newGroupListIndex;
            }
        }

        /// <summary>
        /// Fresh scan for any bin row, stopping at the first match; unlike VariableGroupsList it
        /// leaves isBinFull untouched.
        /// </summary>
        public bool CheckBinIsFull()
        {
            bool isFull = false;
            foreach ( DataRow dr in dsExpression.Tables[0].Rows )
            {
                if ( dr.ItemArray[2].ToString() == "Recycle Bin" )
                {
                    isFull = true;
                    break;
                }
            }
            return isFull;
        }

        /// <summary>
        /// Value from the last VariableGroupsList read, not a fresh scan; CheckBinIsFull scans the
        /// rows.
        /// </summary>
        public bool BinIsFull
        {
            get
            {
                return isBinFull;
            }
        }

        #endregion

        #region Add Details

        /// <summary>
        /// An empty group makes Add auto-number the name and place the row in the current group.
        /// </summary>
        public string Add( string strExp, string strXpath, string strResult, string strContext, string filePath, int start, int length, int resultsCount )
        {
            return Add( "", strExp, strXpath, strResult, strContext, filePath, start, length, resultsCount );
        }

        /// <summary>
        /// Always restarts the counter at 1, so auto-naming tries Name1 upward.
        /// </summary>
        public string Add( string strGrp, string strExp, string strXpath, string strResult, string strContext, string filePath, int start, int length, int resultsCount )
        {
            return Add( true, strGrp, strExp, strXpath, strResult, strContext, filePath, start, length, resultsCount );
        }

        /// <summary>
        /// Adds a row to the shared table and returns the name actually stored. With an empty
        /// group, the counter is appended to the name, the row goes into GroupName, and a key clash
        /// retries with the next number. With a group given, the name is used as is and a clash
        /// throws "Duplicate name". Example: Name1 and Name2 exist and the counter is 1, so Name1
        /// fails, then Name2 fails, and Name3 is stored and returned.
        /// </summary>
        public string Add( bool resetCounter, string strGrp, string strExp, string strXpath, string strResult, string strContext, string filePath, int start, int length, int resultsCount )
        {
            if ( resetCounter )
            {
                expressionCounter = 1;
            }
            // An empty name becomes "Name" before any suffix is added.
            if ( strExp == "" )
            {
                strExp = "Name";
            }
            // This is decided before strGrp is filled in below, so only a caller-supplied group
            // makes the row a named variable.
            bool bIsVariableExpression = ( strGrp != "" );
            if ( !bIsVariableExpression )
            {
                strExp += Convert.ToString( expressionCounter );
            }
            if ( strGrp == "" )
            {
                strGrp = this.GroupName;
            }
            bool isvariable = true;
            // One slot per expression column. Only isvariable, name, group, expression, context
            // and comment are set here; UpdateExpression then fills this slot's value, position
            // and count.
            Object[] expDetails = new Object[29];
            // Goes into the comment column (6) as the row's starting comment, with the local time.
            string createdTime = String.Format( "Created: {0}", DateTime.Now );
            // Bumped before the insert, so after a clash, counter - 1 is the number just tried.
            expressionCounter++;
            try
            {
                expDetails[0] = isvariable;
                expDetails[1] = strExp;
                expDetails[2] = strGrp;
                expDetails[3] = strXpath;
                expDetails[6] = createdTime;
                expDetails[5] = strContext;

                // Throws on a duplicate (name, group) key; the catch below turns that into either
                // a retry or an error.
                DataRow dr = dsExpression.Tables[0].Rows.Add( expDetails );
                UpdateExpression( dr, strResult, start, length, resultsCount );
            }
            catch ( Exception )
            {
                if ( bIsVariableExpression )
                {
                    throw new Exception( "Duplicate name" );
                }
                else
                {
                    // Strips exactly the suffix just tried. For Name10 the counter is already 11,
                    // so two digits go and "Name" remains.
                    int digits = Convert.ToString( expressionCounter - 1 ).Length;
                    strExp = strExp.Remove( strExp.Length - digits );
                    // Passing false keeps the counter rising. Restarting at 1 would repeat the
                    // same clash endlessly.
                    strExp = Add(
                        false,
                        "",
                        strExp,
                        strXpath,
                        strResult,
                        strContext,
                        filePath,
                        start,
                        length,
                        resultsCount );
                }
            }
            return strExp;
        }

        /// <summary>
        /// Writes a value, text start, length and node count into this instance's slot columns.
        /// Slot n maps to 9+n, 13+2n, 14+2n and 25+n; for InstancePosition 1 that is 10, 15, 16 and
        /// 26. Other slots keep their values.
        /// </summary>
        public void UpdateExpression( DataRow dr, string strValue, int start, int length, int nodeCount )
        {
            Object[] expDetails = dr.ItemArray;
            int resultArrayIndex = 9;
            int textStartIndex = 13;
            int textLengthIndex = 14;
            int nodeCountIndex = 25;

            resultArrayIndex += flex.InstancePosition;
            textStartIndex += flex.InstancePosition * 2;
            textLengthIndex += flex.InstancePosition * 2;
            nodeCountIndex += flex.InstancePosition;

            expDetails[resultArrayIndex] = strValue;
            expDetails[textStartIndex] = start;
            expDetails[textLengthIndex] = length;
            expDetails[nodeCountIndex] = nodeCount;
            // ItemArray returns a copy, so the changed array must be assigned back for the row to
            // change; doing so sets all four values in one step.
            dr.ItemArray = expDetails;
        }

        void AddNewDetails( Object[] xpExtendedDetails )
        {
            try
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a new auto-named group. It increments the group counter, restarts expression
        /// numbering and returns the counter plus a letter, e.g. "2a" when the counter was 1.
        /// </summary>
        public string NewExpressionGroup()
        {
            expGroupCounter++;
            expressionCounter = 1;
            return expGroupCounter.ToString() + (char)( expGroupOffset + (int)'a' );
        }

        /// <summary>
        /// Restarts group numbering, so the name returned is "1a".
        /// </summary>
        public string ResetExpressionGroup()
        {
            expGroupOffset = 0;
            expGroupCounter = 0;
            return NewExpressionGroup();
        }

        /// <summary>
        /// Maps the "(All Groups)" pseudo-entry to "global", so Add never stores that placeholder
        /// as a row's group.
        /// </summary>
        public string GroupName
        {
            get
            {
                if ( groupName == "(All Groups)" )
                {
                    return "global";
                }
                else
                {
                    return groupName;
                }
            }
            set { groupName = value; }
        }

        #endregion

        #region Grid Style

        /// <summary>
        /// Restyles according to TypeOfGrid. The variable-list case shows only the value column
        /// beside the name and count, which are always shown.
        /// </summary>
        public void StyleGenericGrid( DataGridView dgv )
        {
            switch ( TypeOfGrid )
            {
                case ExpressionHandler.ResultListEnum.XPathResult:
                    StyleResultGrid( dgv );
                    break;
                case ExpressionHandler.ResultListEnum.XPathExpression:
                    StyleGrid( dgv );
                    break;
                case ExpressionHandler.ResultListEnum.RegexResult:
                    StyleRegexResultGrid( dgv );
                    break;
                case ExpressionHandler.ResultListEnum.VariableList:
                    StyleVariableGrid( dgv,
                        XmlTester.XmlForm.ExpressionTableFlags.Value );
                    break;
                default:
                    break;

            }
        }

        public void StyleResultGrid( DataGridView datagrid )
        {
            StyleResultGrid( datagrid, false );
        }

        /// <summary>
        /// Styles a grid bound to the result table (name, value, type, count, index, filename,
        /// path). Stretched shows the count as "#" and the filename and lets the name size to its
        /// cells; otherwise both are hidden and all visible columns fill. Index and path stay
        /// hidden in both layouts.
        /// </summary>
        public void StyleResultGrid(
            DataGridView datagrid,
            bool isStretched )
        {
            if ( datagrid.ColumnCount == 0 )
            {
                return;
            }

            DataGridViewColumn dc = datagrid.Columns[0];

            dc.Visible = true;
            dc.FillWeight = 25;
            dc.HeaderText = "Name";
            dc.MinimumWidth = 11;
            dc.ReadOnly = true;
            dc.Width = 100;
            if ( isStretched )
            {
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            }
            else
            {
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            dc = datagrid.Columns[1];
            dc.HeaderText = "Value";
            dc.MinimumWidth = 20;
            dc.ReadOnly = true;
            dc.FillWeight = 65;
            if ( isStretched )
            {
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            else
            {
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            dc = datagrid.Columns[2];
            dc.HeaderText = "Type";
            dc.ReadOnly = true;
            dc.MinimumWidth = 10;
            dc.FillWeight = 25;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            if ( isStretched )
            {
                dc = datagrid.Columns[5];
                dc.Visible = true;
                dc.HeaderText = "File Path";
                dc.ReadOnly = true;
                dc.MinimumWidth = 100;
                dc.FillWeight = 25;
                dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                dc = datagrid.Columns[3];
                dc.Visible = true;
                dc.HeaderText = "#";
                dc.ReadOnly = true;

                dc.Width = 35;
            }
            else
            {
                datagrid.Columns[3].Visible = false;
                datagrid.Columns[5].Visible = false;
            }
            datagrid.Columns[6].Visible = false;
            datagrid.Columns[4].Visible = false;

            StyleDataGridHeaders( datagrid );
        }

        /// <summary>
        /// The header colours only take effect because EnableHeadersVisualStyles is turned off;
        /// with visual styles on, WinForms ignores the header cell style.
        /// </summary>
        public static void StyleDataGridHeaders( DataGridView datagrid )
        {
            datagrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            datagrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb( 140, 160, 190 );
            datagrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            datagrid.EnableHeadersVisualStyles = false;
            datagrid.ColumnHeadersHeight = 19;
            datagrid.GridColor = Color.FromArgb( 220, 230, 248 );
        }

        /// <summary>
        /// Styles a grid bound to the regex table (index, value, start, stop, replace). It shows
        /// the number, found text and replacement and hides start and stop. Sorting is disabled, so
        /// rows stay in the order they were added.
        /// </summary>
        public static void StyleRegexResultGrid( DataGridView datagrid )
        {
            DataGridViewColumn dc = datagrid.Columns[0];

            dc.Visible = true;
            dc.HeaderText = "#";
            dc.ReadOnly = true;
            dc.FillWeight = 15;
            dc.Width = 30;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dc.SortMode = DataGridViewColumnSortMode.NotSortable;

            dc = datagrid.Columns[1];
            dc.HeaderText = "Found Text";
            dc.ReadOnly = true;
            dc.FillWeight = 60;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.SortMode = DataGridViewColumnSortMode.NotSortable;

            dc = datagrid.Columns[4];
            dc.HeaderText = "Replace With";
            dc.ReadOnly = true;
            dc.FillWeight = 60;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.SortMode = DataGridViewColumnSortMode.NotSortable;

            dc = datagrid.Columns[2];
            dc.HeaderText = "Start";
            dc.Visible = false;

            dc = datagrid.Columns[3];
            dc.Visible = false;

            StyleDataGridHeaders( datagrid );
        }

        /// <summary>
        /// Sorting by start offset is on by default.
        /// </summary>
        public void StyleAttributesGrid( DataGridView datagrid, DataTable attTable )
        {
            StyleAttributesGrid( datagrid, attTable, true );
        }

        /// <summary>
        /// Binds attTable and shows only its name and value columns. It hides column 0 (start), 1
        /// (end), 4 (index), 5 (type) and 6 (attribute item). Sorting on the hidden start column
        /// orders rows by their start values. Row text colours are then set from the type column.
        /// </summary>
        public void StyleAttributesGrid( DataGridView datagrid, DataTable attTable, bool doSort )
        {
            try
            {
                // Clearing the source first drops the old binding before attTable is bound. A
                // binding failure is swallowed, and the column setup below still runs against
                // whatever columns the grid has.
                datagrid.DataSource = null;
                datagrid.DataSource = attTable;
            }
            catch
            {
            }
            // A single bound row would otherwise show as selected; clearing removes that
            // highlight.
            if ( attTable.Rows.Count == 1 )
            {
                datagrid.ClearSelection();
            }
            datagrid.Columns[0].Visible = false;

            datagrid.Columns[1].Visible = false;
            datagrid.Columns[4].Visible = false;
            datagrid.Columns[5].Visible = false;
            datagrid.Columns[6].Visible = false;
            if ( doSort )
            {
                datagrid.Sort( datagrid.Columns[0], ListSortDirection.Ascending );
            }
            DataGridViewColumn dc = datagrid.Columns[2];
            dc.Visible = true;
            dc.HeaderText = "Name";
            dc.ReadOnly = true;
            dc.FillWeight = 80;
            dc.MinimumWidth = 70;
            dc.Width = 70;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dc.Resizable = DataGridViewTriState.True;

            dc = datagrid.Columns[3];
            dc.HeaderText = "Value";
            dc.ReadOnly = true;
            dc.FillWeight = 20;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Resizable = DataGridViewTriState.True;

            ReColorAttributeGrid( datagrid );
        }

        /// <summary>
        /// Finds groupName among the real groups (indices 1 to Count-2 of VariableGroupsList) and
        /// returns the next index. It wraps to 1 from the last real group or the Recycle Bin. E.g.
        /// for (All Groups), a, global, Recycle Bin: "a" gives 2 and "global" gives 1. It returns
        /// -1 when the group is not found, including "(All Groups)" at index 0, which the loop
        /// skips.
        /// </summary>
        public int MoveToNextGroup()
        {
            ArrayList alGroups = VariableGroupsList;
            int cntGroups = alGroups.Count;
            int newIndex = -1;

            for ( int i = 1; i < cntGroups; i++ )
            {
                if ( alGroups[i].ToString() == groupName )
                {
                    if ( i < cntGroups - 2 )
                    {
                        newIndex = i + 1;
                    }
                    else
                    {
                        newIndex = 1;
                    }
                    break;
                }
            }
            return newIndex;
        }

        /// <summary>
        /// Colours each row's text by the node type in column 5; elements keep the default colour.
        /// The final grid row is skipped, which is the empty new row when users may add rows.
        /// </summary>
        public static void ReColorAttributeGrid( DataGridView datagrid )
        {
            foreach ( DataGridViewRow dr in datagrid.Rows )
            {
                if ( dr.Index < datagrid.Rows.Count - 1 )
                {
                    // A row the grid has begun under Mono holds DBNull
                    if ( dr.Cells[5].Value == null || dr.Cells[5].Value is DBNull )
                    {
                        continue;
                    }
                    // The type cell holds a boxed NodeGridType, which unboxes to its underlying
                    // int.
                    switch ( ( int )dr.Cells[5].Value )
                    {
                        case ( int )ExpressionHandler.NodeGridType.Attribute:
                            dr.DefaultCellStyle.ForeColor = Color.FromArgb( 140, 76, 92 );
                            break;
                        case ( int )ExpressionHandler.NodeGridType.SubElement:
                            dr.DefaultCellStyle.ForeColor = Color.FromArgb( 67, 88, 140 );
                            break;
                        case ( int )ExpressionHandler.NodeGridType.Text:
                            dr.DefaultCellStyle.ForeColor = Color.FromArgb( 64, 64, 64 );
                            break;
                        case ( int )ExpressionHandler.NodeGridType.Comment:
                            dr.DefaultCellStyle.ForeColor = Color.FromArgb( 96, 140, 92 );
                            break;
                        case ( int )ExpressionHandler.NodeGridType.Pi:
                            dr.DefaultCellStyle.ForeColor = Color.FromArgb( 30, 128, 128 );
                            break;
                    }
                }
            }
        }

        #endregion
        #region Created Tables

        /// <summary>
        /// Values stored in the attribute table's type column; ReColorAttributeGrid switches on
        /// them.
        /// </summary>
        public enum NodeGridType { Element = 0, Text, SubElement, Attribute, Comment, Pi }

        /// <summary>
        /// Columns 0 to 6 are name, value, type, count, index, filename and path; StyleResultGrid
        /// addresses them by these positions.
        /// </summary>
        private void CreateResultTable()
        {
            dsResult = new DataSet();
            DataColumn dc;
            DataTable dt = dsResult.Tables.Add( "Result" );
            dc = dt.Columns.Add();
            dc.ColumnName = "name";
            dc.DataType = typeof( String );
            dc.Caption = "Name";
            dc = dt.Columns.Add();
            dc.ColumnName = "value";
            dc.Caption = "Value";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "type";
            dc.Caption = "Type";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "count";
            dc.Caption = "Count";
            dc.DataType = typeof( int );
            dc = dt.Columns.Add();
            dc.ColumnName = "index";
            dc.Caption = "Index";
            dc.DataType = typeof( int );
            dc = dt.Columns.Add();
            dc.ColumnName = "filename";
            dc.Caption = "Filename";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "path";
            dc.Caption = "Path";
            dc.DataType = typeof( String );
        }

        /// <summary>
        /// Keyed on the start column, so Rows.Add rejects a second row with the same start value.
        /// The key is set before the column is named, which does not matter because the key refers
        /// to the column object.
        /// </summary>
        private void CreateAttributeTable()
        {
            dsAttribute = new DataSet();
            DataColumn dc;
            DataTable dt = dsAttribute.Tables.Add( "Attribute" );
            dc = dt.Columns.Add();
            dt.PrimaryKey = new DataColumn[] { dc };
            dc.ColumnName = "start";
            dc.DataType = typeof( int );
            dc.Caption = "Start";
            dc = dt.Columns.Add();
            dc.ColumnName = "end";
            dc.Caption = "End";
            dc.DataType = typeof( int );
            dc = dt.Columns.Add();
            dc.ColumnName = "name";
            dc.Caption = "Name";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "value";
            dc.Caption = "Value";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "index";
            dc.Caption = "Index";
            dc.DataType = typeof( int );
            dc = dt.Columns.Add();
            dc.ColumnName = "type";
            dc.Caption = "Type";
            dc.DataType = typeof( ExpressionHandler.NodeGridType );
            dc = dt.Columns.Add();
            dc.ColumnName = "xmlAttributes";
            dc.Caption = "Attributes";
            dc.DataType = typeof( FlexPath.AttributeProperties.XmlAttItem );
        }

        /// <summary>
        /// Columns 0 to 4 are index, value, start, stop and replace; StyleRegexResultGrid shows 0,
        /// 1 and 4.
        /// </summary>
        private void CreateRegexResultTable()
        {
            dsRegexResult = new DataSet();
            DataColumn dc;
            DataTable dt = dsRegexResult.Tables.Add( "RegexResult" );
            dc = dt.Columns.Add();
            dc.ColumnName = "index";
            dc.DataType = typeof( String );
            dc.Caption = "#";
            dc = dt.Columns.Add();
            dc.ColumnName = "value";
            dc.Caption = "Value";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "start";
            dc.Caption = "Start";
            dc.DataType = typeof( String );
            dc = dt.Columns.Add();
            dc.ColumnName = "stop";
            dc.Caption = "Stop";
            dc.DataType = typeof( int );
            dc = dt.Columns.Add();
            dc.ColumnName = "replace";
            dc.Caption = "Replace";
            dc.DataType = typeof( String );
        }
        #endregion

        #region Xml Error Grid

        /// <summary>
        /// Creates the error table on the first call and only empties it on later calls, so grids
        /// already bound keep the same table object.
        /// </summary>
        public void InitialiseXmlErrorTable()
        {
            if ( dtErrorList != null )
            {
                dtErrorList.Clear();
            }
            else
            {
                CreateXmlErrorTable();
            }
        }

        public DataTable XmlErrorTable
        {
            get { return dtErrorList; }
        }

        /// <summary>
        /// Builds the error table inside a DataSet of its own, stores it in dtErrorList and returns
        /// it. The ReadOnly columns accept values when rows are added but reject later edits.
        /// </summary>
        DataTable CreateXmlErrorTable()
        {
            DataSet dsTemp = new DataSet();
            DataColumn dc;
            dtErrorList = dsTemp.Tables.Add( "Errors" );
            dc = dtErrorList.Columns.Add();
            dc.ColumnName = "message";
            dc.DataType = typeof( string );
            dc.Caption = "Message";
            dc.ReadOnly = true;
            dc = dtErrorList.Columns.Add();
            dc.ColumnName = "position";
            dc.Caption = "Position";
            dc.DataType = typeof( int );
            dc.ReadOnly = true;
            dc = dtErrorList.Columns.Add();
            dc.ColumnName = "length";
            dc.Caption = "Length";
            dc.DataType = typeof( int );
            dc.ReadOnly = true;
            dc = dtErrorList.Columns.Add();
            dc.ColumnName = "sourceUri";
            dc.DataType = typeof( string );
            dc.Caption = "Source Uri";
            dc.ReadOnly = true;
            dc = dtErrorList.Columns.Add();
            dc.ColumnName = "sourceUriFile";
            dc.DataType = typeof( string );
            dc.Caption = "File";
            dc.ReadOnly = true;
            dsTemp.AcceptChanges();
            return dtErrorList;
        }

        /// <summary>
        /// Returns a new set whose ParamList columns named start and stop carry the captions Type
        /// and Comment; StyleXsltParamGrid labels them the same way.
        /// </summary>
        public static DataSet CreateXsltParamTable()
        {
            DataSet dsTemp = new DataSet();
            DataColumn dc;
            DataTable dtParam = dsTemp.Tables.Add( "ParamList" );
            dc = dtParam.Columns.Add();
            dc.ColumnName = "name";
            dc.DataType = typeof( string );
            dc.Caption = "Name";
            dc.ReadOnly = true;
            dc = dtParam.Columns.Add();
            dc.ColumnName = "value";
            dc.Caption = "Value";
            dc.DataType = typeof( string );
            dc.ReadOnly = true;
            dc = dtParam.Columns.Add();
            dc.ColumnName = "start";
            dc.Caption = "Type";
            dc.DataType = typeof( string );
            dc.ReadOnly = true;
            dc = dtParam.Columns.Add();
            dc.ColumnName = "stop";
            dc.Caption = "Comment";
            dc.DataType = typeof( string );
            dc.ReadOnly = true;
            dsTemp.AcceptChanges();
            return dsTemp;
        }

        /// <summary>
        /// Shows the message and the file name (column 4), hiding position, length and the full
        /// source URI.
        /// </summary>
        public static void StyleXmlErrorGrid( DataGridView datagrid )
        {
            if ( datagrid.ColumnCount < 3 )
            {
                return;
            }
            datagrid.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            datagrid.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb( 30, 63, 117 );
            datagrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb( 80, 113, 167 );
            datagrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.White;

            DataGridViewColumn dc = datagrid.Columns[0];
            dc.Visible = true;
            dc.HeaderText = "Message";
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            datagrid.Columns[1].Visible = false;
            datagrid.Columns[2].Visible = false;
            datagrid.Columns[3].Visible = false;

            dc = datagrid.Columns[4];
            dc.Visible = true;
            dc.HeaderText = "File";
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        }

        /// <summary>
        /// Styles a grid bound to a schema table (found, prefix, url, filename, filepath), with the
        /// url column headed "Namespace". It returns early once column 1 is hidden, which this
        /// method itself does, so styling an already-styled grid does nothing. Rows are sorted by
        /// namespace URI.
        /// </summary>
        public static void StyleSchemaValidatorGrid( DataGridView datagrid )
        {
            if ( datagrid.ColumnCount < 5 )
            {
                return;
            }
            if ( !datagrid.Columns[1].Visible )
            {
                return;
            }
            datagrid.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            datagrid.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb( 30, 63, 117 );
            datagrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb( 80, 113, 167 );
            datagrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.White;

            DataGridViewColumn dc = datagrid.Columns[0];
            dc.Visible = false;

            dc = datagrid.Columns[1];
            dc.Visible = false;

            dc = datagrid.Columns[2];
            dc.HeaderText = "Namespace";
            dc.ReadOnly = true;
            dc.FillWeight = 15;
            dc.Width = 45;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            datagrid.Sort( dc, ListSortDirection.Ascending );

            dc = datagrid.Columns[3];
            dc.HeaderText = "File";
            dc.FillWeight = 15;
            dc.ReadOnly = true;
            dc.Width = 45;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            dc = datagrid.Columns[4];
            dc.HeaderText = "Path";
            dc.FillWeight = 15;
            dc.ReadOnly = true;
            dc.Width = 45;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            StyleDataGridHeaders( datagrid );

        }

        /// <summary>
        /// Styles a grid bound to the ParamList table, sorted by parameter name.
        /// </summary>
        public static void StyleXsltParamGrid( DataGridView datagrid )
        {
            if ( datagrid.ColumnCount < 4 )
            {
                return;
            }
            datagrid.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            datagrid.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb( 30, 63, 117 );
            datagrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb( 80, 113, 167 );
            datagrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.White;

            DataGridViewColumn dc = datagrid.Columns[0];
            dc.Visible = true;
            dc.HeaderText = "Param";
            dc.ReadOnly = true;
            dc.FillWeight = 70;
            dc.Width = 30;
            dc.MinimumWidth = 30;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            datagrid.Sort( dc, ListSortDirection.Ascending );

            dc = datagrid.Columns[1];
            dc.HeaderText = "Value";
            dc.ReadOnly = true;
            dc.FillWeight = 30;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            dc = datagrid.Columns[2];
            dc.HeaderText = "Type";
            dc.ReadOnly = true;
            dc.FillWeight = 15;
            dc.MinimumWidth = 30;
            dc.Width = 45;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            dc = datagrid.Columns[3];
            dc.HeaderText = "Comment";
            dc.FillWeight = 15;
            dc.ReadOnly = true;
            dc.Width = 45;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            StyleDataGridHeaders( datagrid );
        }

        /// <summary>
        /// Styles a grid bound to the expression table for browsing. It hides all 29 columns, then
        /// shows name, group and comment and leaves them editable, sorted by name.
        /// </summary>
        public static void StyleXPathViewerGrid( DataGridView datagrid )
        {
            if ( datagrid.ColumnCount < 4 )
            {
                return;
            }
            datagrid.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            datagrid.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb( 30, 63, 117 );
            datagrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb( 80, 113, 167 );
            datagrid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.White;

            for ( int i = 0; i < 29; i++ )
            {
                datagrid.Columns[i].Visible = false;
            }

            DataGridViewColumn dc = datagrid.Columns[1];
            dc.HeaderText = "Name";
            dc.ReadOnly = false;
            dc.FillWeight = 15;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dc.Visible = true;
            datagrid.Sort( dc, ListSortDirection.Ascending );

            dc = datagrid.Columns[2];
            dc.HeaderText = "Group";
            dc.ReadOnly = false;
            dc.FillWeight = 15;
            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dc.Visible = true;

            dc = datagrid.Columns[6];
            dc.HeaderText = "Comment";
            dc.ReadOnly = false;
            dc.FillWeight = 40;

            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dc.Visible = true;
            StyleDataGridHeaders( datagrid );
        }

        /// <summary>
        /// Defaults to the (url, filename) key.
        /// </summary>
        public static DataTable InitialiseSchemaValidatorTable()
        {
            return InitialiseSchemaValidatorTable( false );
        }

        /// <summary>
        /// Builds a schema listing table. With withUriKey the key is the URL alone, so each
        /// namespace appears once; otherwise the (url, filename) key lets the same namespace come
        /// from several files. A duplicate key makes Rows.Add throw.
        /// </summary>
        public static DataTable InitialiseSchemaValidatorTable( bool withUriKey )
        {
            DataTable SchemaTable = new DataTable( "schemaset" );

            DataColumn dc;
            dc = SchemaTable.Columns.Add();
            dc.ColumnName = "found";
            dc.DataType = typeof( bool );

            dc = SchemaTable.Columns.Add();
            dc.ColumnName = "prefix";
            dc.DataType = typeof( string );

            DataColumn dcUri = SchemaTable.Columns.Add();
            dcUri.ColumnName = "url";
            dcUri.DataType = typeof( string );

            DataColumn dcFilename = SchemaTable.Columns.Add();
            dcFilename.ColumnName = "filename";
            dcFilename.DataType = typeof( string );

            dc = SchemaTable.Columns.Add();
            dc.ColumnName = "filepath";
            dc.Caption = "";
            dc.DataType = typeof( string );


            if ( withUriKey )
            {
                SchemaTable.PrimaryKey = new System.Data.DataColumn[] { dcUri }; ;
            }
            else
            {
                SchemaTable.PrimaryKey = new System.Data.DataColumn[] { dcUri, dcFilename };
            }

            return SchemaTable;

        }

        #endregion
    }
}
