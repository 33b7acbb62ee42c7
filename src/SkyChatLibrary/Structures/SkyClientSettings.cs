/*
 * Holds connection and login settings and raises PropertyChanged whenever one of them is assigned,
 * so bound views can refresh.
 */
using System.ComponentModel;

namespace SkyChatLibrary
{
    public class SkyClientSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter stores the value in the property's backing field through the field keyword
        /// and then raises PropertyChanged with the property's name, even when the new value equals
        /// the old one.
        /// </summary>
        public string Server { get; set { field = value; OnPropertyChanged(this, new PropertyChangedEventArgs("Server")); } }
        public int Port { get; set { field = value; OnPropertyChanged(this, new PropertyChangedEventArgs("Port")); } }
        public string Username { get; set { field = value; OnPropertyChanged(this, new PropertyChangedEventArgs("Username")); } }
        public string Password { get; set { field = value; OnPropertyChanged(this, new PropertyChangedEventArgs("Password")); } }
        public string Email { get; set { field = value; OnPropertyChanged(this, new PropertyChangedEventArgs("Email")); } }
        public string Channel { get; set { field = value; OnPropertyChanged(this, new PropertyChangedEventArgs("Channel")); } }

        #region INP Handler function and event

        /// <summary>
        /// Checks for subscribers first because the event is null when none are attached.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INP Handler function and event
    }
}
