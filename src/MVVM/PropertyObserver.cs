using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace ZalnoVex.AnalysisApplication.MVVM
{
    /// <summary>
    /// Calls a handler when a source raises PropertyChanged for a registered property. It listens
    /// weakly, so the source does not keep the observer alive: once the observer is dropped, the
    /// notifications end.
    /// </summary>
    /// <typeparam name="T">The type of the observed source.</typeparam>
    public class PropertyObserver<T> : IWeakEventListener where T : class, INotifyPropertyChanged
    {
        #region Fields
        private readonly WeakReference<T> m_Source;
        private readonly Dictionary<string, Action<T>> m_Handlers = new Dictionary<string, Action<T>>();
        #endregion Fields

        #region Constructors
        /// <param name="source">The object whose property changes are observed.</param>
        public PropertyObserver(T source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            this.m_Source = new WeakReference<T>(source);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Calls <paramref name="handler"/> with the source whenever it raises the property named by
        /// <paramref name="property"/>.
        /// </summary>
        /// <returns>This observer, so that registrations can be chained.</returns>
        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> property, Action<T> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            string propertyName = GetPropertyName(property);
            if (!this.m_Source.TryGetTarget(out T source))
                return this;
            if (!this.m_Handlers.ContainsKey(propertyName))
                PropertyChangedEventManager.AddListener(source, this, propertyName);
            this.m_Handlers[propertyName] = handler;
            return this;
        }

        /// <summary>
        /// Takes the property name from an expression such as <c>n =&gt; n.Property</c>; a
        /// value-type property arrives inside the boxing Convert node.
        /// </summary>
        private static string GetPropertyName(Expression<Func<T, object>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                body = unary.Operand;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("The expression must name a property of the source.", nameof(property));
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(PropertyChangedEventManager))
                return false;
            string propertyName = ((PropertyChangedEventArgs)e).PropertyName;
            if (propertyName != null && this.m_Handlers.TryGetValue(propertyName, out Action<T> handler) && this.m_Source.TryGetTarget(out T source))
                handler(source);
            return true;
        }
        #endregion Methods
    }
}
