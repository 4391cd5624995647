// Base for objects that tell bindings about property changes; serializable, its event is not.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BrineLia
{
    [Serializable]
    public class Notify : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(GetPropertyName(property)));
        }

        /// <summary>The member's name for () => x.Prop, or the text itself for () => "Name".</summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return body is ConstantExpression constant ? constant.Value as string : ((MemberExpression)body).Member.Name;
        }
    }
}
