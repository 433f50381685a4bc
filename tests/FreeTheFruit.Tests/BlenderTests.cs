using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Box2D;
using Box2D.Collision.Shapes;
using Box2D.Common;
using Box2D.Dynamics;
using FreeTheFruit.Core;
using FreeTheFruit.Droid;
using Xunit;

namespace FreeTheFruit.Tests
{
    public class BlenderTests
    {
        static BlenderTests()
        {
            // AppSettings in this process keeps its file in a folder of its own, not the user's.
            Environment.SetEnvironmentVariable("FREETHEFRUIT_DATA", Path.Combine(Path.GetTempPath(), "ftf-blender-" + Guid.NewGuid().ToString("N")));
            Api.Configure("http", "127.0.0.1", 5080);
            Millipede.Core.IoC.RegisterSingleton<IDeviceIdService>(new Device());
        }

        [Fact]
        public void FiveHundredFruitBlendWinsACouponThatTheWalletShowsAndRedeems()
        {
            using (var run = new GameRun())
            {
                run.Play("wait 5");
                // 500 is the score the blend sends; at 200 or more the server's blend rule gives
                // Free Zesty.
                run.SaveRescuedFruit(500);
                // The wallet already holds a coupon, which expires before the one won.
                run.EditServerState(state => state["coupons"].AsArray().Add(new JsonObject { ["Item1"] = 1, ["Item2"] = new JsonObject { ["id"] = 1,
                    ["name"] = "$1 Off Any Zesty", ["programid"] = "990073", ["type"] = "discount", ["barcode"] = "FTF990073000001", ["status"] = "claimed",
                    ["expires"] = DateTime.UtcNow.AddDays(3).ToString("o") } }));
                // A double tap takes one tutorial step, back closes it while its last step fades,
                // and the app goes to the background and back while the coupon won shows, and
                // again once it is redeemed, when the wallet lists it below the other.
                var log = run.Play("wait 5", "frames 100", "tap 374 620", "wait 3", "frames 100",
                    "click blender_next_button", "click blender_next_button", "wait 1", "click blender_next_button", "wait 1",
                    "click blender_next_button", "back", "wait 1",
                    "hold 275 5 200", "wait 5", "click blender_next_button", "wait 1", "click blender_next_button", "wait 1",
                    "pause", "resume", "click doneButton", "wait 3", "click couponLayout", "frames 5", "views", "click doneButton", "wait 1", "views",
                    "pause", "resume", "wait 2", "views");
                Assert.Contains("BlenderTutorial: DismissBlend", log);
                Assert.Contains("POST /api/players/blend?score=500 -> 200", log);
                Assert.Contains("JumpToScreen: CouponWinner", log);
                Assert.Contains("BlenderTutorial: Complete", log);
                // Once as the coupons screen opens, and once as it comes back from the background.
                Assert.Equal(2, Regex.Matches(log, "GET /api/players/1/coupons -> 200").Count);
                Assert.Contains("LinearLayout #barcodeLayout visible", log);
                // The won coupon expires seven days after the blend, so once it shows a little
                // under seven whole days remain and the count reads 6.
                Assert.Contains("TextView #expiryLabel visible \"Expires in 6 days\"", log);
                // Prize 2 follows because the server numbers coupons by list count plus one, and
                // the edit above stored number 1 first. That coupon sits under Item1 and Item2
                // because the server saves its tuple list with fields included.
                Assert.Contains("POST /api/players/redeem?prize=2 -> 200", log);
                Assert.Contains("TextView #expiryLabel visible \"Redeemed on", log);
                // Only the last views dump, after the final return from the background, is
                // checked; carriage returns are removed so the patterns can rely on line feeds
                // alone.
                var wallet = log.Substring(log.LastIndexOf("> views")).Replace("\r", "");
                // A row prints its background drawable, two more lines, then its name, so these
                // patterns fix which coupon each row holds and that the won one shows as redeemed.
                Assert.Matches("@coupon_top\n(.*\n){2}.*\"\\$1 Off Any Zesty\"", wallet);
                Assert.Matches("@coupon_bg_redeemed\n(.*\n){2}.*\"Free Zesty\"", wallet);
                Assert.DoesNotContain("Unhandled exception", log);
                Assert.DoesNotContain("Exception:", log);
            }
        }

        [Fact]
        public void GroupListenersPassOverBodiesWithoutAnObjectAndTakeTheOneCornerPointTouched()
        {
            var simulation = new B2DSimulation(new b2Vec2(0, 10));
            // Ground made straight on the world, with no B2DObject as its user data.
            var ground = simulation.World.CreateBody(new b2BodyDef { position = new b2Vec2(0, 5), type = b2BodyType.b2_staticBody });
            var groundShape = new b2PolygonShape();
            // Half-extents 3 by 0.5 about (0, 5) make the ground span x -3 to 3 with its top at y
            // 4.5, and gravity along +y pulls the boxes down onto it.
            groundShape.SetAsBox(3, 0.5f);
            ground.CreateFixture(new b2FixtureDef { shape = groundShape });
            // A shelf in group 3 whose top lies at y 4.5.
            simulation.CreateBox(b2BodyType.b2_staticBody, new PointF(640, 320), new SizeF(192, 64), 0, null, 3);
            var points = new List<b2Vec2>();
            // Boxes turned 45 degrees land on a corner: one on the ground, one on the shelf.
            foreach (var x in new[] { 0f, 640f })
            {
                var box = simulation.CreateBox(b2BodyType.b2_dynamicBody, new PointF(x, 256), new SizeF(32, 32), 0.7853982f);
                // Every contact type is listened to but only Begin records, so a second begin, or
                // any contact with the ground that has no B2DObject, would add a second point.
                foreach (B2DContactType type in Enum.GetValues(typeof(B2DContactType)))
                    simulation.ContactListener.AddContactEventListener(box, 3, type, data => { if (data.ContactType == B2DContactType.Begin) points.Add(data.GetContactPointAverage()); });
            }
            for (int i = 0; i < 60; i++) simulation.Update();
            // One point near (10, 4.5) is the shelf box's lower corner resting on the shelf top.
            var point = Assert.Single(points);
            Assert.InRange(point.x, 9.9f, 10.1f);
            Assert.InRange(point.y, 4.4f, 4.6f);
        }

        [Fact]
        public async Task RedeemAnswersNullForAPrizeTheWalletDoesNotHold()
        {
            var wallet = new CouponWalletViewModel(new MemoryCache());
            wallet.Prizes.Add(new Prize { id = 7, name = "Free Zesty", status = "claimed" });
            // Prize 8 is not in the wallet, so Redeem answers null and prize 7 keeps its status
            // and stays unredeemed.
            Assert.Null(await wallet.Redeem(8));
            Assert.Equal("claimed", wallet.Prizes[0].status);
            Assert.Null(wallet.Prizes[0].redeemed);
        }

        [Fact]
        public void StatusRefinesOnlyClaimedCouponsByTheirDates()
        {
            var past = DateTime.Now.AddDays(-1).ToString("o");
            var future = DateTime.Now.AddDays(3).ToString("o");
            Assert.Equal(CouponStatus.Claimed, new Prize { status = "claimed", expires = future }.Status());
            // For a claimed coupon a past expiry wins over a redeemed date, while a future expiry
            // lets the redeemed date count.
            Assert.Equal(CouponStatus.Expired, new Prize { status = "claimed", expires = past, redeemed = past }.Status());
            Assert.Equal(CouponStatus.Redeemed, new Prize { status = "claimed", expires = future, redeemed = past }.Status());
            Assert.Equal(CouponStatus.Redeemed, new Prize { status = "redeemed", expires = past }.Status());
            // Claimed with a capital is not claimed, so it maps to None rather than being refined
            // by its dates.
            Assert.Equal(CouponStatus.None, new Prize { status = "Claimed", expires = future }.Status());
        }

        [Fact]
        public void FriendlyExpiryCountsDaysWithinAWeekAndShowsTheDateBeyond()
        {
            Assert.Equal("Expired", DateTime.Now.AddMinutes(-1).FriendlyExpiry());
            Assert.Equal("Expires in 3 days", DateTime.Now.AddDays(3).AddHours(2).FriendlyExpiry());
            // One day, five hours and ten minutes reads in hours, 29 of them, and three days two
            // hours reads in days: whole units are counted and the remainder dropped.
            Assert.Equal("Expires in 29 hours", DateTime.Now.AddDays(1).AddHours(5).AddMinutes(10).FriendlyExpiry());
            Assert.Equal("Expires in 5 hours", DateTime.Now.AddHours(5).AddMinutes(10).FriendlyExpiry());
            var later = DateTime.Now.AddDays(8).AddHours(2);
            // Eight days out is beyond the week, so the date itself shows as day/month/two-digit
            // year.
            Assert.Equal("Expires " + later.ToString("dd/MM/yy"), later.FriendlyExpiry());
            // A coupon without an expiry never expires, so none is shown.
            Assert.Equal(string.Empty, new Prize { status = "claimed" }.FriendlyExpiry());
        }

        [Fact]
        public void IconFollowsTypeAndProgramAndBarcodeIsCode128OfTheCode()
        {
            // 990076 is the programid the server gives $5 Zesty; another discount program gets the
            // coins icon, and an unknown type gets 0, meaning no icon.
            Assert.Equal(Resource.Drawable.coupon_5dollar, new Prize { type = "discount", programid = "990076" }.IconImageResourceId());
            Assert.Equal(Resource.Drawable.coupon_coins, new Prize { type = "discount", programid = "1" }.IconImageResourceId());
            Assert.Equal(Resource.Drawable.coupon_boostcup, new Prize { type = "free-original" }.IconImageResourceId());
            Assert.Equal(0, new Prize { type = "mystery" }.IconImageResourceId());

            Assert.Null(new Prize().GenerateBarcode());
            var bitmap = new Prize { barcode = "FTF990051000001" }.GenerateBarcode();
            Assert.Equal(300, bitmap.Width);
            Assert.Equal(100, bitmap.Height);
            // At mid-height the first pixel must be white, -1 being the writer's colour for unset
            // modules, and some pixel must be the writer's black.
            var row = Enumerable.Range(0, bitmap.Width).Select(x => bitmap.GetPixel(x, 50)).ToList();
            Assert.Equal(-1, row[0]);
            Assert.Contains(unchecked((int)0xFF000000), row);
        }

        sealed class Device : IDeviceIdService
        {
            public string DeviceId => "test";
            public string Name => "test";
            public string ModelName => "test";
            public string AppVersion => "1.0";
        }
    }
}
