/*
 * An Instagram user listed near the phone; IsSelected marks it for "Curtir selecionados".
 */
using System.ComponentModel;

namespace Zalsatra.Models
{
    public class InstaUser : INotifyPropertyChanged
    {
        bool isSelected;

        public long Pk { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string ProfilePicture { get; set; }
        public string ProfilePictureId { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            // PropertyChanged is raised on every assignment, even of the same value, so a row
            // bound to IsSelected redraws when it is toggled. The other properties raise nothing.
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
