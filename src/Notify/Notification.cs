namespace Gartetix.GartetixX.Notify
{
    /// <summary>
    /// What a notification carries: who sent it, and its data.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// The object that sent the notification.
        /// </summary>
        public object Sender { get; }

        /// <summary>
        /// The notification's data, such as a job's name.
        /// </summary>
        public object Data { get; }

        public Notification(object aSender, object aData)
        {
            Sender = aSender;
            Data = aData;
        }
    }
}
