/*
 * Holds the login outcome that Core.validateFlyUser fills in; fields start as a single space and
 * false.
 */
namespace iNavCalc
{
	public class user
	{
        public string userEmail { get; set; }
        public string userName { get; set; }
        public bool isLoggedIn { get; set; }
        public string errMsg { get; set; }


        public user()
        {
            this.userName = " ";
            this.userEmail = " ";
            this.isLoggedIn = false;
            this.errMsg = " ";
        }



	}
}
