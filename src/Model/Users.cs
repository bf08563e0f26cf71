/*
 * Holds the details of one registered user account as plain properties, each reading and writing
 * its own private field with no checks, so any value, null included, is stored exactly as given.
 */
using System;

namespace Form.Model
{
    public class Users
    {
		private string userName;

		private string userPwd;
		
		private string userEmail;

		private string userIphone;

		private string userCompanyName;

		private string companySize;

		private string userRole;

		private string userPainPoint;

		/// <summary>
		/// Both dates hold DateTime.MinValue until they are set.
		/// </summary>
		private DateTime regeditDate;

		private DateTime lastLoginTime;

		/// <summary>
		/// Stored as a string rather than a flag, so any text can be kept here; the class never
		/// interprets it.
		/// </summary>
		private string regeditEnabled;

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Returns exactly the value that was set; the class applies no transformation to it.
        /// </summary>
        public string UserPwd
        {
            get { return userPwd; }
            set { userPwd = value; }
        }

        public string UserEmail
        {
            get { return userEmail; }
            set { userEmail = value; }
        }

        public string UserIphone
        {
            get { return userIphone; }
            set { userIphone = value; }
        }

        public string UserCompanyName
        {
            get { return userCompanyName; }
            set { userCompanyName = value; }
        }
        public string CompanySize
        {
            get { return companySize; }
            set { companySize = value; }
        }

        public string UserRole
        {
            get { return userRole; }
            set { userRole = value; }
        }

        public string UserPainPoint
        {
            get { return userPainPoint; }
            set { userPainPoint = value; }
        }

        /// <summary>
        /// Nothing here links the two dates, so the last login can be set earlier than the
        /// registration date without complaint.
        /// </summary>
        public DateTime RegeditDate
        {
            get { return regeditDate; }
            set { regeditDate = value; }
        }

        public DateTime LastLoginTime
        {
            get { return lastLoginTime; }
            set { lastLoginTime = value; }
        }

        public string RegeditEnabled
        {
            get { return regeditEnabled; }
            set { regeditEnabled = value; }
        }


    }
}
