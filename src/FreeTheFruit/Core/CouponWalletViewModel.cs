/*
 * Keeps the player's won vouchers in memory, mirrors them to a cache under the "prizes" key, and
 * refreshes them from the player service. Init fills the list from the cache. LoadData replaces it
 * with server data grouped by status. Redeem and Blend change single entries and rewrite the
 * cache. Blend also records the win in app settings, tags the player in OneSignal and may flag a
 * review prompt. SelectedPrize reads Prizes through SelectedIndex and returns null when the index
 * is out of range.
 */
namespace FreeTheFruit.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Com.OneSignal;
    using Millipede.Core;

    public class CouponWalletViewModel
    {
        private readonly PlayerService service;

        private readonly ICacheDataProvider cache;

        private readonly Logger logger = new Logger(string.Empty, Logger.Levels.None);

        public CouponWalletViewModel(ICacheDataProvider cache)
        {
            this.cache = cache;

            this.service = new PlayerService();

            this.Prizes = new List<Prize>();

            // -1 means nothing is selected, so SelectedPrize returns null until an index is set.
            this.SelectedIndex = -1;
        }

        public List<Prize> Prizes { get; private set; }

        public int SelectedIndex { get; set; }

        public Prize SelectedPrize => (this.Prizes != null && this.SelectedIndex >= 0 && this.SelectedIndex < this.Prizes.Count) ? this.Prizes[this.SelectedIndex] : null;

        public Prize PrizeWon { get; set; }

        public bool IsWinner => this.PrizeWon != null;

        public void Init()
        {
            var prizes = this.cache.Get<List<Prize>>("prizes");
            // A missing cache entry leaves the current list as it is instead of clearing it.
            if (prizes == null)
            {
                return;
            }

            this.Prizes.Clear();
            // Entries without a positive id or a name are dropped, so invalid cached records never
            // reach the list.
            this.Prizes.AddRange(prizes.Where(x => x.id > 0 && !string.IsNullOrEmpty(x.name)));

            this.logger.V("Init", "{0} prizes", prizes.Count);
        }

        public async Task LoadData()
        {
            this.logger.V("LoadData", "{0} prizes", this.Prizes.Count);
            var prizes = await this.service.Prizes();

            if (prizes != null)
            {
                var prizeList = new List<Prize>();

                // Claimed prizes come first, ordered by latest expiry, then redeemed ones by
                // latest redemption, then expired ones by latest expiry. A prize whose status is
                // none of these three is left out.
                var unClaimed = prizes.Where(x => x.Status() == CouponStatus.Claimed).OrderByDescending(x => x.expires.ToDate());
                var redeemed = prizes.Where(x => x.Status() == CouponStatus.Redeemed).OrderByDescending(x => x.redeemed.ToDate());
                var expired = prizes.Where(x => x.Status() == CouponStatus.Expired).OrderByDescending(x => x.expires.ToDate());

                prizeList.AddRange(unClaimed);
                prizeList.AddRange(redeemed);
                prizeList.AddRange(expired);

                this.Prizes.Clear();
                this.Prizes.AddRange(prizeList.Where(x => x.id > 0 && !string.IsNullOrEmpty(x.name)));

                // The cache gets the sorted list before the id/name filter, and Init filters it
                // again when it reads it back.
                this.cache.Set("prizes", prizeList);
            }
        }

        public async Task<Prize> Redeem(int id)
        {
            // Ids must be unique here, because SingleOrDefault throws if two prizes share one.
            var prize = this.Prizes.SingleOrDefault(x => x.id == id);
            if (prize != null)
            {
                this.logger.V("Redeem", "id:{0}", id);
                var redeem = await this.service.Redeem(id);
                if (redeem != null)
                {
                    this.logger.V("Redeem", "id:{0} redeemed:{1} status:{2}", id, redeem.redeemed, redeem.status);
                    // Only these two fields are copied onto the held prize, so it keeps its place
                    // in the list. The caller gets the server's object.
                    prize.redeemed = redeem.redeemed;
                    prize.status = redeem.status;
                    this.cache.Set("prizes", this.Prizes);

                    return redeem;
                }
            }

            // Returns null both for an unknown id and when the service gives nothing back.
            return null;
        }

        public async Task<bool> Blend(int score, DateTime serverTime)
        {
            // This is stored before the service call, so it is kept even when no prize is won.
            AppSettings.LastFruitBlended = score;

            var prize = await this.service.Blend(score);
            // A win needs a positive id and a name. The new prize goes to the front of the list,
            // ahead of the status order that LoadData builds.
            if (prize != null && prize.id > 0 && !string.IsNullOrEmpty(prize.name))
            {
                this.PrizeWon = prize;
                this.Prizes.Insert(0, prize);
                this.cache.Set("prizes", this.Prizes);
                // Resets the rescued-fruit count and stamps the blend with the server time the
                // caller passed in.
                AppSettings.RescuedFruit = 0;
                AppSettings.LastBlendedDate = serverTime;
                OneSignal.SendTag("hasBlendedFruit", "true");

                this.logger.D("Blend", "Winner! Winner! Chicken dinner!");
                this.logger.D("Blend", "{0} ({1})", prize.id, prize.name, prize.type);

                if (!AppSettings.HasUserDismissedReviewPrompt)
                {
                    // Only these three prize types raise the review flag, and only while the user
                    // has not dismissed that prompt.
                    switch (prize.type)
                    {
                        case "free-boost":
                        case "free-original":
                        case "free-medium":
                            AppSettings.FlagShowReviewPrompt = true;
                            break;
                    }
                }
            }

            // This check ignores the name, so a prize with a positive id but no name returns true
            // without being stored.
            return prize != null && prize.id > 0;
        }

        public async Task ShowFacebookPrompt()
        {
            // Shows only when the prompt was never dismissed, no Facebook ID is stored and exactly
            // one prize is held. The flag is set before the alert, so the prompt appears at most
            // once.
            if (!AppSettings.HasUserDismissedFacebookPrompt && string.IsNullOrEmpty(AppSettings.FacebookID) && this.Prizes.Any() && this.Prizes.Count == 1)
            {
                AppSettings.HasUserDismissedFacebookPrompt = true;
                var appScreenCoordinator = IoC.Resolve<IAppScreenCoordinator>();
                await appScreenCoordinator.ShowAlert("Facebook login", "Log in to Facebook to keep your vouchers safe from Mango Man’s sticky fingers!", "OK", null);
            }
        }

        public async Task<bool> Score(int score)
        {
            var newScore = await this.service.Score(score);
            // True only when the service answers with a result whose player id is positive.
            if (newScore != null && newScore.playerId > 0)
            {
                return true;
            }

            return false;
        }
    }
}
