/*
 * Reads the expired content list through a stored procedure and updates one content row's status,
 * each call opening and disposing its own connection built from the BXCMS setting. Neither method
 * throws. A failure comes back as a null result with the exception message in the ref string.
 * Passing UNPUBLISHED or UNDEPLOYED to ChangeContentStatus also clears the matching flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace BXMCSDBLayer
{
    // One row of the procedure sp_content_expire.
    public class sp_content_expireResult
    {
        public int content_id { get; set; }
        public int box_id { get; set; }
        /// <summary>
        /// Nullable, but ContentExpired always sets it. Convert.ToBoolean throws on a NULL column,
        /// so one NULL flag fails the whole read with err set.
        /// </summary>
        public bool? isPublished { get; set; }
        public bool? isDeployed { get; set; }
        /// <summary>
        /// The 'as string' cast turns a NULL column into null instead of failing.
        /// </summary>
        public string site_svc_prev { get; set; }
        public string site_svc_prod { get; set; }
    }

    // The CMS database, reached through the BXCMS connection string setting.
    public static class PI
    {
        public const int UNPUBLISHED = 7;
        public const int UNDEPLOYED = 11;

        /// <summary>
        /// Opening here means a connection failure throws inside each caller's try and is reported
        /// through err. The caller owns and disposes the connection.
        /// </summary>
        private static MySqlConnection Connect()
        {
            MySqlConnection conn = new MySqlConnection(BXCMSSCHEDULER.My.MySettingsProperty.Settings.BXCMS);
            conn.Open();
            return conn;
        }

        // The expired content that is still published or deployed; null with err set on failure.
        public static List<sp_content_expireResult> ContentExpired(ref string err)
        {
            try
            {
                using (MySqlConnection conn = Connect())
                using (MySqlCommand cmd = new MySqlCommand("sp_content_expire", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    List<sp_content_expireResult> rc = new List<sp_content_expireResult>();
                    using (MySqlDataReader rd = cmd.ExecuteReader())
                    {
                        // All rows are buffered before returning, so an empty result gives an
                        // empty list, not null.
                        while (rd.Read())
                        {
                            rc.Add(new sp_content_expireResult
                            {
                                content_id = Convert.ToInt32(rd["content_id"]),
                                box_id = Convert.ToInt32(rd["box_id"]),
                                isPublished = Convert.ToBoolean(rd["isPublished"]),
                                isDeployed = Convert.ToBoolean(rd["isDeployed"]),
                                site_svc_prev = rd["site_svc_prev"] as string,
                                site_svc_prod = rd["site_svc_prod"] as string
                            });
                        }
                    }
                    return rc;
                }
            }
            catch (Exception exp)
            {
                // err is written only here. On success it keeps whatever the caller passed, so
                // check the result for null.
                err = exp.Message;
                return null;
            }
        }

        // Sets the status of a content item, clearing its published flag for UNPUBLISHED and its
        // deployed flag for UNDEPLOYED, and records who changed it. Returns the number of rows it
        // matched; null with err set on failure.
        public static int? ChangeContentStatus(int content_id, int status, string op_usr_id, ref string err)
        {
            try
            {
                using (MySqlConnection conn = Connect())
                using (MySqlCommand cmd = new MySqlCommand(
                    "UPDATE content SET status = @status, op_usr_id = @op_usr_id," +
                    " is_published = CASE WHEN @status = @unpublished THEN 0 ELSE is_published END," +
                    " is_deployed = CASE WHEN @status = @undeployed THEN 0 ELSE is_deployed END" +
                    " WHERE content_id = @content_id", conn))
                {
                    // @status is compared with the constants inside the SQL, so status and flag
                    // change in one statement. For example, status 11 sets is_deployed to 0 and
                    // leaves is_published as it was, while any other status leaves both flags
                    // alone.
                    cmd.Parameters.AddWithValue("@status", status);
                    cmd.Parameters.AddWithValue("@op_usr_id", op_usr_id);
                    cmd.Parameters.AddWithValue("@unpublished", UNPUBLISHED);
                    cmd.Parameters.AddWithValue("@undeployed", UNDEPLOYED);
                    cmd.Parameters.AddWithValue("@content_id", content_id);
                    // A result of 0 means no row has that content_id.
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception exp)
            {
                err = exp.Message;
                return null;
            }
        }
    }
}
