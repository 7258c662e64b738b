namespace RalteRia.Data.Types
{
    /// <summary>
    /// Reply to a session request. HasError is a string here, not a bool.
    /// </summary>
    public class ZCreditCreateSessionResponse
    {
        public string HasError { get; set; }  // string - Whether the API call was completed.
        public string ObjectName { get; set; }
        public CreateSessionResponse Data { get; set; }  // object:
                                                         //   Return code – integer -  For “SessionId” succeed result value greater than 0.In case of error we use the list of error codes described on the developer center.
                                                         //   Return message - string - In case of error we use the list of error codes described on the developer center.
                                                         //   Session id - string - Session unique id. If integration is being taken care of by using plugins, do not use SessionId.
                                                         //   Session url - string – Session puyssic url.If integration is being taken care of by using plugins, do not use SessionUrl.
    }

    /// <summary>
    /// A ReturnCode greater than 0 means the session was created. It arrives as a string, so it
    /// must be parsed before comparing.
    /// </summary>
    public class CreateSessionResponse
    {
        public string ReturnCode { get; set; }
        public string ReturnMessage { get; set; }
        public string SessionId { get; set; }
        public string SessionUrl { get; set; }
    }
}
