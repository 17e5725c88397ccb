/*
 * Runs once as a scheduled job: it fetches expired content records and takes each one out of
 * published and/or deployed status. After each successful status change it asks the matching site
 * service, over HTTP, to clear the box's cache. Main drives the loop, ClearUpBoxCache makes the
 * cache call and reports failure through its ref message, and LogEntry appends every outcome to a
 * log file beside the executable. The err string is shared by reference across these calls and is
 * reset before each status step. An exception that escapes the loop ends the run after it is
 * logged.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using BXMCSDBLayer;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace BXCMSSCHEDULER
{
    static class Module1
    {
        [STAThread]
        static public void Main()
        {
            try
            {
                 string err = "";
                // A null list means the query failed and err holds the reason; an empty list means
                // nothing has expired.
                List<BXMCSDBLayer.sp_content_expireResult> rc = BXMCSDBLayer.PI.ContentExpired(ref err);

                if (rc == null)
                {
                    Module1.LogEntry(err);
                }
                else if (rc.Count == 0)
                {
                    Module1.LogEntry("0 items has been processed processed.");
                }
                else
                {
                    int? p;
                    // Recorded as the operator for every status change made by this run.
                    string op_usr_id = "SYSTEM_SCHEDULER";
                    int publish_count = 0;
                    int deploy_count = 0;

                    foreach (sp_content_expireResult rec in rc)
                    {
                        // Reset so that a failure message of the previous item does not mark this
                        // item's steps as failed.
                        err = "";
                        if (rec.isPublished == true)
                        {
                            // A null result is treated as failure; only a non-null result counts
                            // the item and triggers the preview cache clear.
                            p = BXMCSDBLayer.PI.ChangeContentStatus(rec.content_id, BXMCSDBLayer.PI.UNPUBLISHED, op_usr_id, ref err);
                            if (p == null)
                            {
                                Module1.LogEntry(err);
                            }
                            else
                            {
                                // A failed cache clear does not undo the status change or the
                                // count; it only adds a note to the item's log line.
                                if (ClearUpBoxCache(rec.box_id, rec.site_svc_prev, ref err) == false)
                                {
                                    Module1.LogEntry(err);
                                }
                                Module1.LogEntry("Item ID " + rec.content_id + " has been un-published." + (err != "" ?" Fail to clear preview site service cache." :""));
                                publish_count++;
                            }
                        }
                        err = "";
                        if (rec.isDeployed == true)
                        {
                            // Same pattern as the publish step, but it uses the production service
                            // URL and the deployment counter.
                            p = BXMCSDBLayer.PI.ChangeContentStatus(rec.content_id, BXMCSDBLayer.PI.UNDEPLOYED, op_usr_id, ref err);
                            if (p == null)
                            {
                                Module1.LogEntry(err);
                            }
                            else
                            {
                                if (ClearUpBoxCache(rec.box_id, rec.site_svc_prod, ref err) == false)
                                {
                                    Module1.LogEntry(err);
                                }
                                Module1.LogEntry("Item ID " + rec.content_id + " has been un-deplopyed." + (err != ""? " Fail to clear deployement site service cache." : ""));
                                deploy_count++;
                            }
                        }
                    }

                    // Counts include only steps whose status change succeeded. For example, 3
                    // records that are all published, one of them also deployed, with every call
                    // succeeding, log 3 and 1.
                    Module1.LogEntry(publish_count.ToString() + " item(s) has been un-published. " +  deploy_count.ToString() + " item(s) has been un-deployed.");
                }
            }
            catch (Exception exp)
            {
                // An exception here abandons the remaining records and the summary line.
                Module1.LogEntry(exp.Message + "\r\n" + exp.StackTrace);
            }
        }

        private static bool ClearUpBoxCache(int box_id, string service_url, ref string msg)
        {
            try
            {
                // The LOGON_NAME setting is encrypted and sent as the pwd parameter; an empty or
                // missing value fails before any request is made.
                string chksum = BXCMSSCHEDULER.My.MySettingsProperty.Settings.LOGON_NAME;
                if (chksum == null || chksum == "")
                {
                    msg = "Global system password is not set";
                    return false;
                }
                chksum = UtilityLibrary.CryptoCore.Encrypt(chksum, ref msg, null);

                // Example: a base of svc and box 7 becomes svc/cms/?rtype=clear&box_id=7.
                if (!service_url.EndsWith("/"))
                {
                    service_url += "/";
                }
                service_url = service_url + "cms/?rtype=clear&box_id=" + box_id.ToString();
                // service_url, which the error messages below quote, does not carry the pwd
                // parameter.
                string request_url = service_url + "&pwd=" + System.Web.HttpUtility.UrlEncode(chksum);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(request_url);
                req.ContentType = "text/plain";
                req.Method = "GET";
                // The value is in milliseconds, so an unresponsive service fails after about five
                // seconds and ends in the catch block.
                req.Timeout = 5000;
                string rtn = "";
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    using (Stream st = resp.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(st))
                        {
                            rtn = sr.ReadToEnd();
                        }
                    }

                }

                // Only a body equal to ok, ignoring case, counts as success; any other text,
                // including ok followed by a newline, is returned in the message.
                if (rtn.ToLower() != "ok")
                {
                    msg = rtn + " for service call " + service_url;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Every exception, including timeouts, HTTP error statuses and encryption errors,
                // is reported with this one message.
                msg = "URL " + service_url + " is inaccessible";
                return false;
            }
        }
        /// <summary>
        /// Appends one timestamped line to execution.log in the executable's folder; any I/O
        /// failure is swallowed so logging cannot stop the job.
        /// </summary>
        static public void LogEntry(string log_msg)
        {
            try
            {
                string filepath = Application.StartupPath + @"\execution.log";
                FileInfo fileInf = new FileInfo(filepath);
                StreamWriter sr = fileInf.AppendText();
                sr.WriteLine(DateTime.Now.ToString() + ": " + log_msg);
                sr.Close();
            }
            catch { }
        }
    }
}
