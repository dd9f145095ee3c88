/*
 * Raises PropertyChanged with the member name read from a lambda such as () => Name, so callers
 * pass no string.
 */
using System;
using System.ComponentModel;

namespace briredor.Tools
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyname)
        {
            if (PropertyChanged == null)
                return;

            // Only a member-access body yields a name; any other lambda body raises no event.
            var memberexpression = propertyname.Body as System.Linq.Expressions.MemberExpression;
            if (memberexpression == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(memberexpression.Member.Name));
        }
    }
}
