/*
 * Plain data holder for campaign state; the blender tutorial reads CampaignClosed.
 */
namespace FreeTheFruit.Core
{
	public class CampaignStatus
	{
		public CampaignStatus ()
		{
		}

		public string ServerTime { get; set;}
		public bool CampaignClosed { get; set;}
		public bool CouponsClosed { get; set;}
	}
}
