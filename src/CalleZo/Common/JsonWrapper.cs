namespace CalleZo.Common
{
    /// <summary>
    /// Keeps the JSON library behind one call, so the callers don't name it.
    /// </summary>
    public static class JsonWrapper
    {
        public static T DeserializeObject<T>(string jsonDataString)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonDataString);
        }
    }
}
