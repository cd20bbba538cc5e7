namespace King.GameClient
{
    using Newtonsoft.Json;

    /// <summary>
    /// Builds the JSON of an analytics event for the SDK to complete: a non-null entry in
    /// autoFillKeys names the SDK value ("coreUserId", "installId") that goes in the slot of the
    /// same index in values.
    /// </summary>
    public static class JsonUtil
    {
        public static string CreateEventJson(int eventId, object[] values, object[] autoFillKeys)
        {
            return JsonConvert.SerializeObject(new
            {
                eventId = eventId,
                values = values,
                autoFillKeys = autoFillKeys
            });
        }
    }
}
