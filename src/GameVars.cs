/*
 * Holds static tuning values for coins, ads, launches, notifications and the level loop. All the
 * fields are public and static, so other code can change them at runtime. The three Coins
 * properties multiply a base value by SaveGame's CoinMultiplier each time they are read; for
 * example, CoinsPerAdBase 15 with a multiplier of 2 gives 30.
 */
using UnityEngine;

public class GameVars
{
    public static int							CoinsPerGrabBase = 1;
    public static int							CoinStartPlatform = 20;
    /// <summary>
    /// A Range of 2 to 5, stored as Min and Max.
    /// </summary>
    public static Range							CoinFrequency = new Range(2, 5);

    public static int							FloatStartPlatform = 100;
    public static Range							FloatFrequency = new Range (2, 20);

    public static int							CoinsPerAdBase = 15;
    public static int							AdRewardStartPlatform = 20;
    public static int							MinPlatformsPerAd = 3;
    public static System.TimeSpan				MinTimeSinceAd = System.TimeSpan.FromMinutes(4);
    public static System.TimeSpan				ShortMinTimeSinceAd = System.TimeSpan.FromMinutes(2);

    public static int							StandardLaunchCost = 60;
    public static int							InstaLaunchCost = 100;
    public static int							HurryLaunchCost = 50;

    public static int							CoinsForDuplicateCharacter = 50;
    public static int							CoinsPerComboTarget = 50;

    /// <summary>
    /// Five launch durations, ordered from 1 minute to 8 hours.
    /// </summary>
    public static System.TimeSpan[]				LaunchTime = new System.TimeSpan[] {
        System.TimeSpan.FromMinutes(1),
        System.TimeSpan.FromMinutes(15),
        System.TimeSpan.FromHours(1),
        System.TimeSpan.FromHours(4),
        System.TimeSpan.FromHours(8)
    };

    public static int							ArrivalPlatformsAhead = 2;

    public static int							ShowRateUsStartPlatform = 49;
    public static int							MinPlatformsSinceRateUs = 97;

    public static int							SupplyBoxStartPlatform = 5;
    public static System.TimeSpan				TimeToSupplyBoxNotification = System.TimeSpan.FromHours(6);
    public static int							CoinsPerSupplyBoxBase = 50;

    /// <summary>
    /// LoopEnd is also read by BackgroundGenerator, which flattens the background past LoopEnd -
    /// 100.
    /// </summary>
    public static int							LastPlatform = 10001;
    public static int							LoopStart = -1000;
    public static int							LoopEnd = 129731;
    public static System.TimeSpan[]				Reminders = new System.TimeSpan[] {
        System.TimeSpan.FromDays(1),
        System.TimeSpan.FromDays(5),
        System.TimeSpan.FromDays(14)
    };

    public static int							NotificationSoundStart = 10;
    public static int							NotificationSoundEnd = 22;

    public static int							SpecialCharacterBonus = 500;

    /// <summary>
    /// Read on each access, so a change to CoinMultiplier takes effect immediately.
    /// </summary>
    public static int							CoinsPerGrab {
        get {
            return CoinsPerGrabBase * SaveGame.Instance.CoinMultiplier;
        }
    }

    public static int							CoinsPerAd {
        get {
            return CoinsPerAdBase * SaveGame.Instance.CoinMultiplier;
        }
    }

    public static int							CoinsPerSupplyBox {
        get {
            return CoinsPerSupplyBoxBase * SaveGame.Instance.CoinMultiplier;
        }
    }
}
