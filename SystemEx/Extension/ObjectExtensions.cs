using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace WELNEVEL.SystemEx.Extension.ObjectExtensions
{
    /// <summary>
    /// Serialization, change notification and argument checks for any object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// The object as XmlSerializer text.
        /// </summary>
        public static string SeralizeObjectToXML<T>(this T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the name of the member in <paramref name="property"/>, the
        /// member's owner as sender; nothing happens without a handler.
        /// </summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
        {
            if (handler == null) return;
            var member = (MemberExpression)property.Body;
            var owner = member.Expression as ConstantExpression;
            handler(owner == null ? null : owner.Value, new PropertyChangedEventArgs(member.Member.Name));
        }

        /// <summary>
        /// Throws ArgumentNullException naming the variable in <paramref name="variable"/> when
        /// <paramref name="value"/> is null.
        /// </summary>
        public static void ThrowIfNull<T>(this T value, Expression<Func<T>> variable)
        {
            if (value == null) throw new ArgumentNullException(((MemberExpression)variable.Body).Member.Name);
        }
    }
}
