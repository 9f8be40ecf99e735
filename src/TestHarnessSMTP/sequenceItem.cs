/*
 * Holds one mail message read from a text stream. scan reads 'name: value' header lines, taking
 * To, From and Subject into fields and all other headers into a collection, treats everything
 * after the first empty line as the body, and always closes the reader. getHeaders then copies the
 * parsed values out through ref parameters, so it is meant to follow a scan. ToString returns
 * fileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;

namespace TestHarnessSMTP
{
    public class sequenceItem
    {
        private string folderName;
        private string fileName;
        private string msgTo;
        private string msgFrom;
        private string msgSubject;
        private NameValueCollection headerPairs;
        private string content = "(empty)";
        private string msgBody = "";
        private bool msgHTML = false;

        //-------------------------------------------//
        private static string delimiter = ">";

        //-------------------------------------------//
        public sequenceItem() { }

        //-------------------------------------------//
        public override string ToString()
        {
            return fileName;
        }

        //-------------------------------------------//
        private void removeName(ref string mailAddress)
        {
            if (mailAddress.Contains("<") && mailAddress.Contains(">"))
            {
                int n = mailAddress.IndexOf("<");
                mailAddress = mailAddress.Substring(1 + n, mailAddress.IndexOf(">") - (1 + n));
            }
        }
        //-------------------------------------------//
        public bool scan(StreamReader sr)
        {
            try
            {
                // A fresh collection on each call keeps headers from an earlier scan out of this
                // one.
                headerPairs = new NameValueCollection();
                int fieldCount = 0;
                bool parseBody = true;
                //-----------------------------//
                try
                {
                    // Success needs fieldCount to reach 3; each To, From or Subject line adds one,
                    // so a repeated To with no Subject also reaches 3.
                    while (!sr.EndOfStream)
                    {
                        string ln = sr.ReadLine();
                        if (ln.Length > 0)
                        {
                            // n > 0 needs a name before the colon; lines with no colon or starting
                            // with one are skipped.
                            int n = ln.IndexOf(":");
                            if (n > 0)
                            {
                                // Upper-case copy is only for case-insensitive matching; values
                                // are cut from the original line, so their case is kept.
                                string tmp = ln.ToUpper();

                                if (tmp.StartsWith("TO:"))
                                {
                                    msgTo = ln.Substring(n + 1).Trim();
                                    fieldCount++;
                                }
                                else if (tmp.StartsWith("FROM:"))
                                {
                                    msgFrom = ln.Substring(n + 1).Trim();
                                    fieldCount++;
                                }
                                else if (tmp.StartsWith("SUBJECT:"))
                                {
                                    msgSubject = ln.Substring(n + 1).Trim();
                                    fieldCount++;
                                }
                                else if (tmp.StartsWith("CONTENT-TYPE:"))
                                {
                                    // Tests the upper-cased value, so 'text/html' sets the HTML
                                    // flag.
                                    if (tmp.Substring(n + 1).Contains("HTML"))
                                    {
                                        msgHTML = true;
                                    }
                                    parseBody = false;
                                }
                                else if (ln.Contains(":"))
                                {
                                    int idx = ln.IndexOf(":");
                                    string key = ln.Remove(idx);
                                    key = key.Trim();
                                    string val = ln.Substring(idx + 1);
                                    val = val.Trim();
                                    headerPairs.Add(key, val);
                                }
                            }
                        }
                        else
                        {
                            // The first empty line ends the headers; the rest of the stream
                            // becomes the body and the loop ends since the stream is exhausted.
                            msgBody = sr.ReadToEnd();
                        }
                    }
                    //----------------------//
                    return (fieldCount == 3);
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    // Runs on every exit, so the caller's reader cannot be used again after scan.
                    sr.Close();
                }
            }
            catch (Exception ex2)
            {
                return false;
            }
        }


        //-------------------------------------------//
        public void getHeaders(ref string msgF, ref string msgT, ref string msgS, ref string msgB, ref bool msgH, ref NameValueCollection msgHeaders)
        {
            //-------------------------------------------//
            msgF = msgFrom;
            msgT = msgTo;
            msgS = msgSubject;
            msgB = msgBody;
            msgH = msgHTML;
            // Hands out the collection object itself, not a copy.
            msgHeaders = headerPairs;
        }
    }
}
