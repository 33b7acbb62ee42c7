using System.ComponentModel;

namespace SkyChatLibrary
{
    public class SkyClientSettings : INotifyPropertyChanged
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Channel { get; set; }

        #region INP Handler function and event

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INP Handler function and event
    }
}
