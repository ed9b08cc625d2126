/*
 * Opens a SQL Server connection with a SQL login and tries at most twice. If the login fails
 * because the password has expired or must be changed, it sets a new password and retries with it;
 * any other error is printed.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace ChangePassword1
{
    class Program
    {
        static void Main(string[] args)
        {
            using (var cn = new SqlConnection("uid=sampleuser;pwd=<password>;server=.;database=pubs"))
            {
                // The loop stops as soon as Open succeeds, so a second pass only happens after a
                // failed first attempt.
                for (int i = 0; i < 2 && cn.State == ConnectionState.Closed; i++)
                {

                    try
                    {
                        // Try default password

                        cn.Open();
                    }
                    catch (SqlException ex)
                    {

                        if (ex.Number == 18487 || ex.Number == 18488)
                        {
                            // ChangePassword connects on its own with the old credentials, so cn
                            // stays closed and untouched here.
                            SqlConnection.ChangePassword("uid=sampleuser;pwd=<password>;server=.", "<new-password>");

                            // The second pass then opens cn with the new password.
                            cn.ConnectionString = "uid=sampleuser;pwd=<new-password>;server=.;database=pubs";

                            // If the error is number 18487 then the users password has expired. If the Error number is 18488
                            // then the users password must be changed.
                        }
                        else
                        {
                            // For other errors the next pass retries the same connection string.
                            Console.WriteLine(ex.Message);
                            if (ex.InnerException != null) Console.WriteLine(ex.InnerException.Message);
                        }

                    }
                }
            }
        }
    }
}
