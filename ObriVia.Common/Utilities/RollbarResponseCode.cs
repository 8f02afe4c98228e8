namespace ObriVia.Common.Utilities
{
    /// <summary>
    /// How Rollbar answered an item, from the HTTP status of its reply.
    /// </summary>
    public enum RollbarResponseCode
    {
        Success,
        BadRequest,
        Unauthorized,
        AccessDenied,
        RequestTooLarge,
        UnprocessablePayload,
        TooManyRequests,
        InternalServerError,
        UnhandledException
    }
}
