/*
 * Holds the fixed player-facing text and link values for the app as static members of one class
 * that has no methods. Other code reads them by name, and nothing here decides when or where they
 * appear. Multi-line texts are verbatim literals, so their line breaks, blank lines and trailing
 * spaces are part of the value. Some texts carry a {0} placeholder that a composite-format call
 * must fill before display. Two dictionaries map the same 46 six-digit voucher codes, one to
 * redemption terms and one to a display name, so a code found in one is also found in the other.
 */
using System;

namespace FreeTheFruit.Core
{
	/// <summary>
	/// Being static, the class can't be instantiated, and its field initializers run once, before
	/// the first static field is read. If one of them throws, for example when a dictionary
	/// initializer meets a repeated key, the first access raises TypeInitializationException. Every
	/// later access to the class then fails the same way for the rest of the process. Fields that
	/// are static but neither const nor readonly can be reassigned by any code, and the new value
	/// is then seen app-wide.
	/// </summary>
	public static class AppContent
	{
		#region LEGAL (Keep in sync with iOS)

		/// <summary>
		/// Subject name and key hash are kept as plain strings, and nothing in this class compares
		/// them with anything. How they are matched, including whether letter case or separators in
		/// the hex text matter, is decided by the code that reads them.
		/// </summary>
		public static string CertificateSubjectName = @"CN=*.appmaker.example, OU=Domain Control Validated";
		public static string CertificatePublicKeyHashString = @"A85AA64BFCEBC17CE10B585D8FF67293208101BB";

		/// <summary>
		/// Both links use store URI schemes rather than web addresses. On Android a market: link is
		/// handed to an app registered for that scheme, and starting an intent that no installed
		/// app handles throws ActivityNotFoundException.
		/// </summary>
		public static string AppleAppStoreLink = @"itms-apps://itunes.apple.com/app/idAPPLE_APP_ID";
		public static string GooglePlayStoreLink = @"market://details?id=com.example.freethefruit";

		/// <summary>
		/// In this verbatim literal, every line break and blank line inside the quotes becomes part
		/// of the text, and the text ends with a line break because the closing quote sits on its
		/// own line. Typographic quote marks are stored as they are, so the font that shows them
		/// must have those characters. A double quote would have to be written as two double quotes
		/// inside this literal.
		/// </summary>
		public static string Terms = @"1. General

1.1 By installing the ‘Free the Fruit’ Application (“Game App”) You agree to be bound by these Terms and Conditions.  You must not do anything with the Game App which is not expressly permitted by these Terms and Conditions.

1.2 We may at any time for any reason:

1.2.1 Modify or withdraw the Game App;

1.2.2 Modify, suspend or terminate operation of or access to the Game App;

1.2.3 Change any policies or terms;

1.2.4 Interrupt operation of the Game App; and

1.2.5 Upgrade the Game App for fixes, and to add support for new functions.

1.3 You must check these Terms and Conditions for any changes. Your continued use of the Game App following any changes means that You accept and agree to any changes We may make.

1.4 The Game App may be downloaded for free from the Apple store. You must be over 13 years to create an Apple account. If you are under 13 years, your parent or legal guardian can create an account for you using Family Sharing. Apple Inc. is not a sponsor of or involved in the creation of the Game App.

1.5 The Game App may be downloaded for free from Google Play. You must be over 13 years to create a Google Play account. Google Inc. is not a sponsor of or involved in the creation of the Game App.   

2. Conditions of Using the Game App

2.1 As long as You comply with these Terms and Conditions We grant You a personal non-exclusive, non-transferrable free revocable licence to use the Game App for Your personal use in accordance with these Terms and Conditions.

2.2 Except as expressly provided in these Terms and Conditions, no part of the Game App and no Content may be copied, reproduced, republished, uploaded, posted, publically displayed, encoded, translated, transmitted or distributed in any way, or used for any commercial purpose without Our prior written consent.

2.3 You will not allow third parties on Your behalf to do any other things detailed in clause 2.2, nor reverse engineer or create any derivative works of the Game App.

2.4 Additional terms and conditions may apply to features of the Game App, such as competitions or promotions, all of which are deemed to be a part of these Terms and Conditions. If there is a conflict between these Terms and Conditions and the terms and conditions posted for a specific feature of the Game App or for any prize offered through or on the Game App, the latter will prevail.

2.5 The terms of agreement with Your mobile network provider apply when using the Game App. Therefore, you may be charged fees by Your mobile network provider for network connection services while accessing the Game App and any associated third party charges that may arise. You are responsible for all such fees.

2.6 If you are under 18 years, you must obtain consent from your parents or legal guardians before you use the Game App. 

3. Proprietary Rights

3.1 All intellectual property rights in the Game App are owned or controlled by Us.

4. Availability

4.1 We do not warrant that the Game App will be available at all times.

4.2 We will use reasonable efforts to make the Game App available at all times, however, the quality and availability of the Game App may be affected by factors outside of Our reasonable control such as Your internet connection or other network issues.

4.3 We do not accept responsibility for unavailability of the Game App.

4.4 We will not be responsible for any support or maintenance of the Game App.

5. Privacy and Security

5.1 We are committed to the Australian Privacy principles, and have established policies and procedures to ensure that all personal information is handled in accordance with the Australian Privacy Principles and the Privacy Act 1988 (Cth).

5.2 By using the Game App You agree that We may collect and use personal information and data and related information, including but not limited to your shopping preferences with Us, technical information about Your device, system and application software, and information about your location. We collect this information for a number of reasons, including to better understand Your requirements and preferences, to facilitate the provision of updates, and to provide You with offers that are of greater interest or benefit to You.

5.3 Any personal information You supply to Us as a result of Your use of the Game App will be used by Us in accordance with our Privacy Policy.

5.4 You are responsible for maintaining the confidentiality of the information You hold for Your account, including Your password, and for all activity that occurs under Your account as a result of Your failing to keep this information confidential. You must immediately notify Us of any unauthorised use of Your account or password, or any other breach of security.

6. Prizes

6.1 From time to time, competitions or promotions may be run where you are eligible to win a prize by completing a game of skill. Chance will not play any part in determining winners.

6.2 Vouchers awarded as prizes will be subject to the prevailing terms and conditions of use.

6.3 Vouchers awarded as a prize are subject to the prevailing terms and conditions of use.

7. Limitation of Liability

7.1 Except where prohibited by law, We will not be liable for any direct, indirect, special, punitive, exemplary or consequential losses or damages of any kind arising out of Your use of or access to the Game App, including loss of profit or the like whether or not in contemplation of the parties, whether based on breach of contract, tort, product liability or otherwise.

7.2 We are not liable to You for any damage or alteration to Your equipment including but not limited to computer equipment, handheld device or mobile telephone handset as a result or installation or use of the Game App.

8. Disclaimer of Warranties

8.1 Other than those implied by law and which cannot be excluded, the Game App is provided ‘as is’ and ‘as available’ without warranty of any kind.

8.2 We do not warrant that the Game App or any content, service or feature of the Game App will be error free, or uninterrupted or that any defects will be corrected or that Your use of the Game App will provide any specific results.


8.3 To the maximum extent permitted by law, We disclaim all express and implied warranties with regard to the Game App including accuracy, merchantability and fitness for particular purpose.

9. Termination

9.1 We may terminate use of the Game App at any time without notice.

9.2 Upon termination, the rights and licence granted to You will immediately terminate and You must cease using the Game App.

10. Governing Law

10.1 The laws of the State of Victoria and the Commonwealth of Australia govern these Terms and Conditions.

11. Definitions

In these Terms and Conditions:

Us, We or Our means Zesty Drinks Pty Ltd (ACN 000 000 000).

You or Your means the person to whom the device is registered or the person authorised to use the device, upon which the Game App is installed.

Game App means the application provided by Us relating to the goods or services offered or any upgrades and other software enabling use of the Game App.
";

		/// <summary>
		/// These web addresses for the full terms and privacy policy are separate from the Terms
		/// text above. The wording in the app and the pages at these addresses are therefore
		/// separate copies that drift apart when only one is edited.
		/// </summary>
		public static string TermsLinkUrl = @"http://freethefruit.zestydrinks.example/termsandconditions.html";
		public static string PrivacyLinkUrl = @"http://freethefruit.zestydrinks.example/privacy-policy.html";

		#endregion

		/// <summary>
		/// Help text for each round. The number in the name is the only link to a round, since
		/// nothing here selects between them.
		/// </summary>
		public static string HowToPlayRound1 = @"Help Mango Man on his quest to free fruit from all the Zesty Stores. Swipe fruit to match three or more. Complete the fruit objectives then battle the fruitnapper to free the fruit from the store to reach the next level.";
		public static string HowToPlayRound2 = @"Help Mango Man on his quest to free fruit from all Zesty Stores. Swipe fruit to match three or more and defeat the fruitnapper, try not to match the skulls or you will lose health! The battle ends when someone's health bar hits zero. If you win, the fruit you've freed will pop up on your home screen!";

		/// <summary>
		/// The blank line separating the second paragraph is part of the value. Indenting the
		/// continuation lines to match the code would put those spaces into the displayed text.
		/// </summary>
		public static string BlendHelp = @"Hold down the skull button to blend fruit for a Zesty voucher!

The more fruit you blend, the better your chance of winning your favourite smoothie. Blend big to win big!";
		/// <summary>
		/// A variant of the blend help that speaks of a leaderboard score instead of a voucher.
		/// Which one shows is decided outside this class.
		/// </summary>
		public static string BlendHelp2 = @"Hold down the button to blend fruit to get on the leaderboard. The more fruit you blend, the higher your score.";

		/// <summary>
		/// Two callouts of different length for the same leaderboard. The week and top-5 figures
		/// are written into the text and follow no value in this class, so a change to those rules
		/// elsewhere needs this wording edited by hand.
		/// </summary>
		public static string LeaderboardCallout1 = @"How much fruit have you blended? Rank in the top 5 at the end of the week to win a Zesty gift voucher!";
		public static string LeaderboardCallout2 = @"Blend fruit to get on the leaderboard!";

		/// <summary>
		/// The title is stored already in capitals, so it shows that way unless the view changes
		/// its casing.
		/// </summary>
		public static string UnlockTitle = @"ENTER YOUR POWER UP CODE";
		/// <summary>
		/// The line breaks are placed by hand to set the width of each line, so rewording means
		/// moving them too. The view's own wrapping can still break lines further.
		/// </summary>
		public static string UnlockCodeHelp1 = @"Pop in your code below to get a
randomly awesome game perk to give
you and Mango Man a boost!";

		/// <summary>
		/// The first line break sets the question apart from the instruction that follows it.
		/// </summary>
		public static string UnlockCodeHelp2 = @"Don’t have a code?
Head to your local Zesty store and pick up a Free the Fruit power up card with every Zesty!";

		/// <summary>
		/// A plain message with no placeholder, so it can be shown as is without any formatting
		/// call.
		/// </summary>
		public static string UnlockCodeInvalid = @"Oops! Looks like this is not a valid code. Double check the code on the back of your card.";
		/// <summary>
		/// {0} is a composite-format placeholder, so string.Format(UnlockCodeTimeGated, "5 hours")
		/// gives text whose last line is "5 hours". The space left before some line breaks is kept
		/// in the value. The 24-hour figure is fixed text, not taken from any value here. Any
		/// literal brace added later would have to be doubled, or formatting throws
		/// FormatException.
		/// </summary>
		public static string UnlockCodeTimeGated = @"You can only enter a Zesty 
code once every 24 hours.

You can enter a new code in 
{0}";
		/// <summary>
		/// The same {0} rule applies: string.Format(UnlockCodeSuccessNormal, "a shield") gives
		/// "Woohoo! You just got a shield!". Formatting this text with no argument throws
		/// FormatException, because index 0 has nothing to fill it.
		/// </summary>
		public static string UnlockCodeSuccessNormal = @"Woohoo! You just got {0}!";
		/// <summary>
		/// This has the same shape as the normal success message and differs only in the opening
		/// word, so both accept the same single argument.
		/// </summary>
		public static string UnlockCodeSuccessGold = @"Booyah! You just got {0}!";

		/// <summary>
		/// Three paragraphs split by blank lines that are kept in the value. The expiry and
		/// once-only rules stated here are text only; nothing in this class enforces them.
		/// </summary>
		public static string CouponHelp = @"Your wallet contains all the vouchers you've received from blending fruit.

Present vouchers at any Zesty store and our Zesties will scan the barcode on your phone for you to redeem.

Vouchers expire, so make sure you use them in time and remember they can only be redeemed once. Just tap the redeemed button after you've claimed to grey out your voucher so you don't get confused!";

		/// <summary>
		/// These are the numbered steps of the blender tutorial, where the digit after
		/// BlenderTutorial gives the step. The two intro lines are alternatives for the same step:
		/// one urges play, the other reacts to fruit already collected.
		/// </summary>
		public static string BlenderTutorial1_JanineIntro1 = @"Psst, Penny here, founder of Zesty Drinks! Play the game to free some fruit!";
		public static string BlenderTutorial1_JanineIntro2 = @"Psst, Penny here, founder of Zesty! That's a mighty fine bunch of fruit, they'd be delicious blended!";
		/// <summary>
		/// Steps 2 and 3 in voucher wording. The lines with the AfterCampaign suffix below are the
		/// leaderboard versions of the same two steps.
		/// </summary>
		public static string BlenderTutorial2_Blend = @"Hold down that skull until you have blended pear-fection! I'll even trade you a voucher to use in store!";
		public static string BlenderTutorial3_Blend = @"There's heaps of vouchers up for grabs. The more fruit chillin' in your blender, the better the voucher!";

		/// <summary>
		/// Leaderboard wording for steps 2 and 3, used in place of the voucher lines above.
		/// </summary>
		public static string BlenderTutorial2_BlendAfterCampaign = @"Go on, do it, blend those juicy fruit to get on the leaderboard.";
		public static string BlenderTutorial3_BlendAfterCampaign = @"The more you blend, the higher your score. Check out the leaderboard to see how you rank.";

		/// <summary>
		/// Step 4 speaks of a voucher and its 7-day window, and step 5 of the leaderboard and a
		/// once-a-day limit. Both limits are fixed text here.
		/// </summary>
		public static string BlenderTutorial4_OnceBlended = @"Check out your a-peel-ing voucher! Be sure to redeem it at your local Zesty in the next 7 days!";
		public static string BlenderTutorial5_OnceBlended = @"Blend more fruit to climb the leaderboard! Blend wisely... you can only blend once a day!";

		/// <summary>
		/// Three lines for a tutorial that follows a game victory, numbered in the order they are
		/// meant to be read.
		/// </summary>
		public static string GameVictoryBlenderTutorial1 = @"Ha! You'll never stop me giving the people what they want!";
		public static string GameVictoryBlenderTutorial2 = @"I know you want delicious juice & smoothie goodness too, so blend those fruit to win a voucher.";
		public static string GameVictoryBlenderTutorial3 = @"And keep playing to pop more fruit in your blender!";

		/// <summary>
		/// Lines for the voucher barcode screen: the first is about scanning, the second is for a
		/// voucher marked redeemed by mistake.
		/// </summary>
		public static string CouponScanBarcode1 = @"Scan this barcode at a Zesty store to use your voucher, but you can only scan it once!";
		public static string CouponScanBarcode2 = @"Accidentally hit redeemed? It's all good. You can still scan in store if you haven't already!";

		// Review Prompt
		public static string ReviewPromptTitle = @"Mango Man still loves you!";
		/// <summary>
		/// The line breaks split the body into three short lines. The title above is a static field
		/// and can be reassigned at runtime, unlike the const button labels below.
		/// </summary>
		public static string ReviewPromptBody = @"Even after blending his friends!
Are the feelings mutual?
Leave a review!";

		/// <summary>
		/// The button labels are const, so their values are copied into every place that uses them
		/// when that code is compiled. Code in another assembly keeps the old text until it is
		/// rebuilt as well. As constants they can also be used where C# demands a constant, such as
		/// attribute arguments or switch case labels.
		/// </summary>
		public const string ReviewPromptYesLabel = @"Yes";
		public const string ReviewPromptNoLabel = @"No thanks";
		public const string ReviewPromptLaterLabel = @"Maybe later";

		// Forced Update
		public const string ForcedUpdatePromptTitle = @"Fresh is best!";
		/// <summary>
		/// Body text for the update prompt. Its cancel label repeats the review prompt's "Maybe
		/// later" as a separate constant, so editing one does not change the other.
		/// </summary>
		public const string ForcedUpdatePromptBody = @"Get with the times & update to the newest version of Free The Fruit.";
		public const string ForcedUpdatePromptOkLabel = @"OK";
		public const string ForcedUpdatePromptCancelLabel = @"Maybe later";

		// Benefits
		public const string BenefitsFacebookPromptTitle = @"Facebook login";
		/// <summary>
		/// Prompt text giving the reason to log in. The curly apostrophe is stored as is and needs
		/// a font that has that character.
		/// </summary>
		public const string BenefitsFacebookPromptBody = @"Log in to Facebook to keep your vouchers safe from Mango Man’s sticky fingers!";

		// Coupons
		public static System.Collections.Generic.Dictionary<string, string> CouponTerms = new System.Collections.Generic.Dictionary<string, string>
		{
			{ "990051", "Scan in-store to redeem. Single use only. Valid for one Original Zesty, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990052", "Scan in-store to redeem. Single use only. Valid for one Original Protein Supreme, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990053", "Scan in-store to redeem. Single use only. Valid for one Original Mango Mirage, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990054", "Scan in-store to redeem. Single use only. Valid for one Original Mango Magic, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990055", "Scan in-store to redeem. Single use only. Valid for one Original All Berry Bang, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990056", "Scan in-store to redeem. Single use only. Valid for one Original Banana Buzz, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990057", "Scan in-store to redeem. Single use only. Valid for one Original Strawberry Squeeze, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990058", "Scan in-store to redeem. Single use only. Valid for one Original Wondermelon, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990059", "Scan in-store to redeem. Single use only. Valid for one Original Weekend Warrior, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990060", "Scan in-store to redeem. Single use only. Valid for one Original Pro-Choc, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990061", "Scan in-store to redeem. Single use only. Valid for one Original Grape Escape, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990062", "Scan in-store to redeem. Single use only. Valid for one Original Caribbean Green, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990063", "Scan in-store to redeem. Single use only. Valid for one Original Two & Five Juice, additional ingredients and Boosters will be charged extra. Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990064", "Scan in-store to redeem. Single use only. Valid for one Original Mango Tango Crush, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },

			{ "990081", "Scan in-store to redeem. Single use only. Valid for one Medium Mango Magic, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990082", "Scan in-store to redeem. Single use only. Valid for one Medium All Berry Bang, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990083", "Scan in-store to redeem. Single use only. Valid for one Medium Banana Buzz, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990084", "Scan in-store to redeem. Single use only. Valid for one Medium Strawberry Squeeze, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990085", "Scan in-store to redeem. Single use only. Valid for one Medium Wondermelon, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990086", "Scan in-store to redeem. Single use only. Valid for one Medium Weekend Warrior, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990087", "Scan in-store to redeem. Single use only. Valid for one Medium Pro-Choc, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990088", "Scan in-store to redeem. Single use only. Valid for one Medium Grape Escape, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990089", "Scan in-store to redeem. Single use only. Valid for one Medium Caribbean Green, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990090", "Scan in-store to redeem. Single use only. Valid for one Medium Two & Five Juice, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990091", "Scan in-store to redeem. Single use only. Valid for one Medium Mango Tango Crush, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },

			{ "990065", "Scan in-store to redeem. Single use only. Valid for one Chocolate Protein Ball. Not valid with app orders or any other offer including Vibe club." },
			{ "990066", "Scan in-store to redeem. Single use only. Valid for one Peanut Butter Protein Ball. Not valid with app orders or any other offer including Vibe club." },
			{ "990067", "Scan in-store to redeem. Single use only. Valid for one Cashew & Cacao Protein Ball. Not valid with app orders or any other offer including Vibe club." },
			{ "990068", "Scan in-store to redeem. Single use only. Valid for one White Chocolate Protein Ball. Not valid with app orders or any other offer including Vibe club." },

			{ "990069", "Scan in-store to redeem. Single use only. Valid for one Chocolate Protein Ball when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990070", "Scan in-store to redeem. Single use only. Valid for one Peanut Butter Protein Ball when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990071", "Scan in-store to redeem. Single use only. Valid for one Cashew & Cacao Protein Ball when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990072", "Scan in-store to redeem. Single use only. Valid for one White Chocolate Protein Ball when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990073", "Scan in-store to redeem. Single use only. Not valid with app orders or any other offer including Vibe club." },
			{ "990074", "Scan in-store to redeem. Single use only. Not valid with app orders or any other offer including Vibe club." },
			{ "990075", "Scan in-store to redeem. Single use only. Not valid with app orders or any other offer including Vibe club." },
			{ "990076", "Scan in-store to redeem. Single use only. Valid for any Zesty,additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." },
			{ "990077", "Scan in-store to redeem. Single use only. Valid for a free Zesty when full priced Zesty is purchased in the same transaction. Additional ingredients and Boosters will be charged extra. Second Zesty to be of equal or lesser value. Not valid with app orders or any other offer including Vibe club." },
			{ "990078", "Scan in-store to redeem. Single use only. Valid for a $1 Zesty when full priced Zesty is purchased in the same transaction. Additional ingredients and Boosters will be charged extra. Second Zesty to be of equal or lesser value. Not valid with app orders or any other offer including Vibe club." },
			{ "990079", "Scan in-store to redeem. Single use only. Valid for one bottle of Mt Franklin water when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990080", "Scan in-store to redeem. Single use only. Valid for a Powerpack (3 Boosters of your choice) when you purchase any Zesty in the same transaction. Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },

			{ "990094", "Scan in-store before 12pm Monday - Friday to redeem. Single use only. Valid for one slice of Banana Bread when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990095", "Scan in-store before 12pm Monday - Friday to redeem. Single use only. Valid for Banana Bread for $1 when you purchase any Zesty in the same transaction. Not valid with app orders or any other offer including Vibe club." },
			{ "990096", "Scan in-store before 12pm Monday - Friday to redeem. Single use only. Valid for $3 off Original Brekkie to Go-Go, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990097", "Scan in-store before 12pm Monday - Friday to redeem. Single use only. Valid for one Original Brekkie to Go-Go, additional ingredients and Boosters will be charged extra. Whey protein and Boosters not suitable for children under 15 years or pregnant women, except for chia and lucuma powder. Not valid with app orders or any other offer including Vibe club." },
			{ "990140", "Scan in-store before 12pm Monday - Friday to redeem. Single use only. Valid for one Original Strawbrekky or Bircher Bliss, additional ingredients and Boosters will be charged extra. Not valid with app orders or any other offer including Vibe club." }
		};

		#region display names for new Coupons
		/// <summary>
		/// This uses the same six-digit string keys as CouponTerms, and lookups use the default
		/// ordinal, case-sensitive comparer, so " 990051" with a space does not match. The indexer
		/// throws KeyNotFoundException for an unlisted code and ArgumentNullException for null,
		/// while TryGetValue returns false for an unknown code. Dictionary enumeration order is not
		/// guaranteed, so the grouping here does not set display order. A new code belongs in both
		/// dictionaries to keep their keys equal.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, string> CouponNames = new System.Collections.Generic.Dictionary<string, string>
		{
			{ "990051", "Free Zesty" },
			{ "990052", "Free Original Protein Supreme" },
			{ "990053", "Free Original Mango Mirage" },

			{ "990054", "Free Original Mango Magic" },
			{ "990055", "Free Original All Berry Bang" },
			{ "990056", "Free Original Banana Buzz" },
			{ "990057", "Free Original Strawberry Squeeze" },
			{ "990058", "Free Original Wondermelon" },
			{ "990059", "Free Original Weekend Warrior" },
			{ "990060", "Free Original Pro-Choc" },
			{ "990061", "Free Original Grape Escape" },
			{ "990062", "Free Original Caribbean Green" },
			{ "990063", "Free Original Two & Five Juice" },
			{ "990064", "Free Original Mango Tango Crush" },


			{ "990081", "Free Medium Mango Magic" },
			{ "990082", "Free Medium All Berry Bang" },
			{ "990083", "Free Medium Banana Buzz" },
			{ "990084", "Free Medium Strawberry Squeeze" },
			{ "990085", "Free Medium Wondermelon" },
			{ "990086", "Free Medium Weekend Warrior" },
			{ "990087", "Free Medium Pro-Choc" },
			{ "990088", "Free Medium Grape Escape" },
			{ "990089", "Free Medium Caribbean Green" },
			{ "990090", "Free Medium Two & Five Juice" },
			{ "990091", "Free Medium Mango Tango Crush" },


			{ "990065", "Free Choc Protein Ball - no purchase necessary" },
			{ "990066", "Free Peanut Butter Protein Ball no purchase necessary" },
			{ "990067", "Free Cashew & Cacao Protein Ball no purchase necessary" },
			{ "990068", "Free White Chocolate Protein Ball no purchase necessary" },

			{ "990069", "Free Choc Protein Ball - with any drink purchase" },
			{ "990070", "Free Peanut Butter Protein Ball with any drink purchase" },
			{ "990071", "Free Cashew & Cacao Protein Ball with any drink purchase" },
			{ "990072", "Free White Chocolate Protein Ball with any drink purchase" },



			{ "990073", "$1 Off Any Zesty" },
			{ "990074", "$2 Off Any Zesty" },
			{ "990075", "$3 Off Any Zesty" },
			{ "990076", "$5 Zesty" },
			{ "990077", "Buy one get one free" },
			{ "990078", "Buy one get one for $1" },
			{ "990079", "Free bottle of Mt Franklin water with any Zesty purchase" },
			{ "990080", "Free Power Pack with any Zesty Purchase" },

			{ "990094", "Free Banana Bread with any Zesty purchase (Valid Mon-Fri Until 12pm)" },
			{ "990095", "$1 Banana Bread with any Zesty purchase (Valid Mon-Fri Until 12pm)" },
			{ "990096", "$3 off Brekkie to Go-go (Valid Mon-Fri Until 12pm)" },
			{ "990097", "Free Brekkie to Go-go (Valid Mon-Fri Until 12pm)" },
			{ "990140", "$5 Strawbrekky or Bicher Bliss smoothie (valid until 12pm on weekdays)" }
		};
		#endregion
	}
}
