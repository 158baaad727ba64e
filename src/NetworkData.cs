using System;
using System.Collections.Generic;

[Serializable]
public class NetworkData {
    public String errorMessage;
    /// <summary>
    /// 0 means success; -1000 and -1001 are set locally for transport and parse failures.
    /// </summary>
    public int errorCode;
    public Dictionary<String, object> items;
}
