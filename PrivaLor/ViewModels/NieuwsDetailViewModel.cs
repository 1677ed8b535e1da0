/*
 * Declares only the PropertyChanged event required by change notification and an empty
 * constructor.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace PrivaLor.ViewModels
{
    public class NieuwsDetailViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public NieuwsDetailViewModel()
        {
        }
    }
}
