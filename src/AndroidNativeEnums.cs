/// <summary>
/// Yes is 0, so the default value of this enum is Yes.
/// </summary>
public enum AN_Bool
{
    Yes,
    No
}

public enum AN_CameraCaptureType
{
    Thumbnail,
    FullSizePhoto
}

public enum AN_InAppType
{
    Consumable,
    NonConsumable,
    Subscription
}

public enum AN_LicenseRequestResult
{
    RESULT_LICENSED,
    RESULT_RETRY,
    RESULT_NOT_LICENSED,
    ERROR_CHECK_IN_PROGRESS,
    ERROR_INVALID_PACKAGE_NAME,
    ERROR_INVALID_PUBLIC_KEY,
    ERROR_MISSING_PERMISSION,
    ERROR_NON_MATCHING_UID,
    ERROR_NOT_MARKET_MANAGED,
    ERROR_UNKNOWN
}

public enum AN_PlusBtnAnnotation
{
    ANNOTATION_NONE,
    ANNOTATION_BUBBLE,
    ANNOTATION_INLINE
}

public enum AN_PlusBtnSize
{
    SIZE_SMALL,
    SIZE_MEDIUM,
    SIZE_TALL,
    SIZE_STANDARD
}

public enum AN_SoomlaEventType
{
    /// <summary>
    /// Values are explicit and start at 1, so 0 matches no member.
    /// </summary>
    SOOMLA_EVENT_STARTED = 1,
    SOOMLA_EVENT_FINISHED = 2,
    SOOMLA_EVENT_CNACELED = 3,
    SOOMLA_EVENT_FAILED = 4
}

public enum AN_SoomlaSocialProvider
{
    FACEBOOK = 1,
    TWITTER = 2,
    GOOGLE = 3,
    INSTAGRAM = 4
}

public enum AdroidActivityResultCodes
{
    /// <summary>
    /// Follows Android activity result codes: OK is -1, CANCELED is 0, FIRST_USER is 1.
    /// </summary>
    RESULT_OK = -1,
    RESULT_CANCELED = 0,
    RESULT_FIRST_USER = 1
}

public enum AndroidCameraImageFormat
{
    JPG,
    PNG
}

public enum AndroidDialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED,
    CLOSED
}

public enum AndroidMonth
{
    JANUARY,
    FEBRUARY,
    MARCH,
    APRIL,
    MAY,
    JUNE,
    JULY,
    AUGUST,
    SEPTEMBER,
    OCTOBER,
    NOVEMBER,
    DECEMBER
}

public enum GADBannerSize
{
    /// <summary>
    /// Values are explicit and start at 1, so 0 matches no member.
    /// </summary>
    BANNER = 1,
    SMART_BANNER = 2,
    FULL_BANNER = 3,
    LEADERBOARD = 4,
    MEDIUM_RECTANGLE = 5
}

public enum GADInAppResolution
{
    RESOLUTION_SUCCESS,
    RESOLUTION_FAILURE,
    RESOLUTION_INVALID_PRODUCT,
    RESOLUTION_CANCELLED
}

public enum GPAchievementState
{
    STATE_UNLOCKED,
    STATE_REVEALED,
    STATE_HIDDEN
}

public enum GPAchievementType
{
    TYPE_STANDARD,
    TYPE_INCREMENTAL
}

/// <summary>
/// Members are listed in reverse order, but explicit values make TODAY 0 and ALL_TIME 2.
/// </summary>
public enum GPBoardTimeSpan
{
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

public enum GPCollectionType
{
    GLOBAL,
    FRIENDS
}

public enum GPConnectionState
{
    STATE_UNCONFIGURED,
    STATE_DISCONNECTED,
    STATE_CONNECTING,
    STATE_CONNECTED
}
