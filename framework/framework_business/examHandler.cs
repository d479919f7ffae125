using MySqlConnector;

namespace framework_business
{
    /// <summary>Enums of the exam area.</summary>
    public static class examNums
    {
        /// <summary>pal_SubjectResource.role; 0 = no role.</summary>
        public enum SubjectResourceRole { Grader = 1, Initiator = 2, ReviewerBEnglish = 3 }
    }

    public static class examHandler
    {
        /// <summary>The user's role on an exam subject (pal_SubjectResource), 0 when the user has none.</summary>
        public static int GetSubjectResourceRole(int subjectId, oUser user)
        {
            using (MySqlConnection con = xData.Open(false))
            using (MySqlCommand cmd = xData.Command(con, "SELECT role FROM pal_SubjectResource WHERE subjectId = @s AND userId = @u"))
            {
                cmd.Parameters.AddWithValue("@s", subjectId);
                cmd.Parameters.AddWithValue("@u", user == null ? 0 : user.recId);
                object o = cmd.ExecuteScalar();
                return o == null ? 0 : System.Convert.ToInt32(o);
            }
        }
    }
}
