/*
 * Shape of a server reply: an error code (0 on success), its message, and named payload items.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NetworkData {
    public enum ErrorCode { Success = 0, UserDataNotFoundFailed = 101, DailyRewardDuplicateFailed = 102 }
    public String errorMessage;
    public int errorCode;
    public Dictionary<String, object> items;
}
