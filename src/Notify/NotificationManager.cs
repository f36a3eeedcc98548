namespace IxvaTra.Notify
{
    /// <summary>
    /// Shows each notification in the next free slot at its location and moves the ones above
    /// down when one closes.
    /// </summary>
    public class NotificationManager : IDisposable
    {
        public enum NotificationStatus { Notification, Success, Warning, Error }

        public enum NotificationLocation { RightBottom, ParentCenter }

        public static NotificationManager Instance { get; } = new();

        private readonly List<(NotificationControl Control, NotificationLocation Location)> notifications = new();

        public void Notify(string header, string data, int timer, NotificationStatus status) =>
            Notify(header, data, timer, status, NotificationLocation.RightBottom, "");

        /// <summary>details, when given, shows as the notification's tool tip.</summary>
        public void Notify(string header, string data, int timer, NotificationStatus status, NotificationLocation location, string details)
        {
            var control = new NotificationControl(header, data, notifications.Count(x => x.Location == location), timer, status, location);
            if (!string.IsNullOrWhiteSpace(details))
                control.ToolTip = details;
            notifications.Add((control, location));
            control.Closed += (sender, e) =>
            {
                notifications.RemoveAll(x => x.Control == control);
                foreach (var (above, _) in notifications.Where(x => x.Location == location && x.Control.Count > control.Count))
                    above.MoveDown();
            };
            control.Show();
        }

        /// <summary>Closes every open notification.</summary>
        public void Dispose()
        {
            foreach (var (control, _) in notifications.ToList())
                control.Close();
        }
    }
}
