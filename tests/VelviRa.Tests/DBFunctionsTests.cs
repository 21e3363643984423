/*
 * Runs the reader-based methods of the site's internal DBFunctions three times each inside
 * Domain.RunOnSmallPool. The type is reached by reflection through the UserMaster assembly, and
 * the test passes when every call returns.
 */
using System;
using System.Data.SqlClient;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>The site's data helper DBFunctions (internal to the site, so called by reflection).</summary>
    [TestFixture]
    public class DBFunctionsTests
    {
        [Test]
        public void ReaderCalls_ReleaseTheirConnections()
        {
            Domain.RunOnSmallPool(EachReaderCallThrice);
        }

        static void EachReaderCallThrice()
        {
            Type type = typeof(UserMaster).Assembly.GetType("VelviRa.DBFunctions");
            object db = Activator.CreateInstance(type);
            // The overload is chosen by the runtime types of the arguments, so the literals 3 and
            // 6 pick an int overload. A null argument would fail at GetType, and an unmatched
            // signature leaves GetMethod with nothing to invoke.
            Func<string, object[], object> call = (name, args) => type.GetMethod(name, Array.ConvertAll(args, a => a.GetType())).Invoke(db, args);
            for (int i = 0; i < 3; i++)
            {
                call("GetYearlyNextID", new object[] { "EXAM_ID", "STUDENT_EXAM_SUB_MASTER" });
                call("strNextID", new object[] { "Anatomy", "EXAM_ID", "STUDENT_EXAM_SUB_MASTER" });
                call("strNextID", new object[] { "Anatomy", "EXAM_ID", "STUDENT_EXAM_SUB_MASTER", 3, 6 });
                call("CheckRights", new object[] { "Admin/NotListed.aspx" });
                var cmd = new SqlCommand();
                cmd.Parameters.AddWithValue("@userid", "admin");
                call("execute_SP_RETURN_DS", new object[] { "sp_UserPass_Select", cmd });
            }
        }
    }
}
