/*
 * Keeps one process-wide list of message names and callbacks. Send runs, on the sender's thread,
 * each callback under the name that casts to Action<TSender, TArgs>, and quietly skips the rest.
 */
namespace IxvaTra.Services.Messaging
{
    /// <summary>Hands a message from one view model to those that subscribed to its name.</summary>
    public static class MessagingCenter
    {
        private static readonly List<(string Message, Delegate Callback)> subscriptions = new();

        public static void Subscribe<TSender, TArgs>(string message, Action<TSender, TArgs> callback)
        {
            lock (subscriptions)
                subscriptions.Add((message, callback));
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            List<Action<TSender, TArgs>> callbacks;
            // The list is copied under the lock, so a running callback can subscribe without
            // changing a list that is still being enumerated.
            lock (subscriptions)
                callbacks = subscriptions.Where(x => x.Message == message).Select(x => x.Callback)
                    .OfType<Action<TSender, TArgs>>().ToList();
            callbacks.ForEach(callback => callback(sender, args));
        }
    }
}
