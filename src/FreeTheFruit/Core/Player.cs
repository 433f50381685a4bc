/*
 * Plain data records for a player account, a login token, a prize, a leaderboard score entry and a
 * version-check result. Each is a class of settable properties with a parameterless constructor
 * and no behaviour of its own.
 */
using Android.Views;
using Xamarin.Facebook;
using PCLStorage;

namespace FreeTheFruit.Core
{
	public class Player
	{
		public Player() {}
		public int id { get; set; }
		public string username { get; set; }
		public string email { get; set; }
		public string firstName { get; set; }
		public string lastName { get; set; }
		public string facebookId { get; set; }
		public string deviceName { get; set; }
		public string deviceTokenId { get; set; }
		public string status { get; set; }
	}

	public class AccessToken
	{
		public AccessToken() {}
		public string id { get; set; }
		/// <summary>
		/// ttl is kept as an int and created as a plain string; nothing here parses or checks
		/// either one.
		/// </summary>
		public int ttl { get; set; }
		public string created { get; set; }
		public int userId { get; set; }
	}

    public class Prize
    {
        public Prize() { }
        public int id { get; set; }
        public string name { get; set; }
        public string programid { get; set; }
        public string type { get; set; }
        public string barcode { get; set; }
        public string status { get; set; }
        public string expires { get; set; }
        public string redeemed { get; set; }

    }
    public class Score
    {
        public int rank { get; set; }
        public string firstName { get; set; }
        public int score { get; set; }
        public string name { get; set; }
        public string facebookid { get; set; }
        public int playerId { get; set; }
    }

	public class VersionCheck
	{
		public VersionCheck() {}
		public bool updateAlert { get; set; }
	}
}
