namespace Plugin.Sdk.Interfaces
{
    /// <summary>A handler of the front application's notifications; the plugin's start finds its handlers by it.</summary>
    public interface IEventsHandler
    {
    }
}
