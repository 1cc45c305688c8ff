/*
 * Holds the player-facing text for incentive notifications and rate-app prompts as public static
 * fields, so other code reads them by name and can reassign them at runtime. Each incentive group
 * has a title, a subtitle and a one-line TitleAndSub form. For most groups that form is the title
 * and subtitle joined.
 */
using UnityEngine;

public class GameStrings
{
	public static string DailyBonusIncentiveTitle = "Your credit bonus is ready to collect!";
	public static string DailyBonusIncentiveSubtitle = "Get your free credits now!";
	public static string DailyBonusIncentiveTitleAndSub = "Your credit bonus is ready to collect! Get your free credits now!";

	public static string WelcomeBackBonusIncentiveTitle = "Your credit bonus is ready to collect!";
	public static string WelcomeBackBonusIncentiveSubtitle = "Get your free credits now!";
	public static string WelcomeBackBonusIncentiveTitleAndSub = "Your credit bonus is ready to collect! Get your free credits now!";

	/// <summary>
	/// {0} is a string.Format slot for the credit amount, and the TitleAndSub form keeps the same
	/// slot, so both need the argument.
	/// </summary>
	public static string RetentionIncentiveTitle = "You won {0} FREE bonus credits!";
	public static string RetentionIncentiveSubtitle = "Play Lucky Wheel Slots and win big!";
	public static string RetentionIncentiveTitleAndSub = "You won {0} FREE bonus credits! Play Lucky Wheel Slots and win big!";

	public static string NoonIncentiveTitle = "Free Credits! Lucky Wheel Slots, baby!";
	public static string NoonIncentiveSubtitle = "You've already won free credits!";
	public static string NoonIncentiveTitleAndSub = "Lucky Wheel Slots, baby! Here's some free credits!";

	public static string SaleIncentiveTitle = "A sale just started!";
	public static string SaleIncentiveSubtitle = "Play now for great deals on credits!";
	public static string SaleIncentiveTitleAndSub = "A sale just started! Play now for great deals on credits!";


	public static string RateAppDialogText = "Share your love of Vegas and rate this game!";
	public static string RateAppFeedbackText = "If you have any suggestions or trouble with the game, please contact us!";
	public static string RateAppRequestText1 = "Lady luck treating you well? Give Lucky Wheel Slots a review!";
	public static string RateAppRequestText2 = "5 Star reviews help us keep free updates coming.";

	/// <summary>
	/// {0} takes the minimum credit balance, and formatting is left to the caller.
	/// </summary>
	public static string HighRollerRequirementText = "You require at least {0} credits to enter the Penthouse.";
}
