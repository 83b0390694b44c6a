/*
 * Validates view-model properties for WPF bindings through IDataErrorInfo. On the first lookup of
 * any column, the subclass's InitalizeValidationRules runs with this object as registrar, and its
 * AddRule calls fill a map from each property name to an ordered list of rules. Every later lookup
 * runs that property's rules against its current value and reports the first error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using GalaSoft.MvvmLight;

namespace DorroZa.Gui.ViewModels
{
    public abstract class ValidatingViewModelBase : WeViewModelBase, IDataErrorInfo, IValidationRuleRegistrar

    {
        /// <summary>
        /// This stays null until the first indexer read, and AddRule relies on
        /// LazyInitializeValidationRules having created it.
        /// </summary>
        private IDictionary<string, IList<ValidationRuleBase>> m_validationRules;
        protected ValidatingViewModelBase()
        {
        }
        protected abstract void InitalizeValidationRules(IValidationRuleRegistrar registrar);

        public string this[string columnName]
        {
            get
            {
                LazyInitializeValidationRules();

                IList<ValidationRuleBase> rules;
                // A property with no registered rules is reported as valid.
                if (!m_validationRules.TryGetValue(columnName, out rules)) return "";

                // Rules run in registration order, so when two rules fail, only the message of the
                // one added first is returned.
                foreach (var rule in rules)
                {
                    var error = rule.Validate();
                    if (!string.IsNullOrEmpty(error)) return error;
                }

                return "";
            }
        }
        public string Error
        {
            // Only per-property errors are reported, and the object-level error is always empty.
            get { return ""; }
        }
        void IValidationRuleRegistrar.AddRule<TResult>(Expression<Func<TResult>> expr, Func<TResult, string> validationFunction)
        {
            if (expr == null) throw new ArgumentNullException("expr");
            if (validationFunction == null) throw new ArgumentNullException("validationFunction");

            // The rule's constructor checks the expression and derives the key, so () => Name is
            // stored under "Name".
            var rule = new ValidationRule<TResult>(GetType(), expr, validationFunction);

            IList<ValidationRuleBase> rules;
            if (!m_validationRules.TryGetValue(rule.PropertyName, out rules))
            {
                // Several rules may share one property, and the list is created when its first
                // rule arrives.
                m_validationRules.Add(rule.PropertyName, rules = new List<ValidationRuleBase>());
            }
            rules.Add(rule);
        }
        private void LazyInitializeValidationRules()
        {
            if (m_validationRules != null) return;

            m_validationRules = new Dictionary<string, IList<ValidationRuleBase>>();
            InitalizeValidationRules(this);
        }
        private abstract class ValidationRuleBase
        {
            protected ValidationRuleBase()
            {
            }
            public abstract string Validate();
        }
        private class ValidationRule<TResult> : ValidationRuleBase
        {
            private readonly Expression<Func<TResult>> m_expr;
            private readonly Func<TResult, string> m_validationFunction;
            public ValidationRule(Type viewModelType, Expression<Func<TResult>> expr, Func<TResult, string> validationFunction)
            {
                var memberExpr = expr.Body as MemberExpression;
                // Only a direct property access declared on the concrete view-model type is
                // accepted, so a property declared on a base class is rejected as well.
                if (memberExpr == null || memberExpr.Member.MemberType != MemberTypes.Property || memberExpr.Member.DeclaringType != viewModelType)
                    throw new ArgumentException("Only lambda expressions containing property references to 'this' are allowed", "expr");
                PropertyName = memberExpr.Member.Name;
                m_expr = expr;
                m_validationFunction = validationFunction;
            }
            public string PropertyName { get; private set; }

            public override string Validate()
            {
                // The expression is compiled on every call and re-reads the property's current
                // value.
                var propertyValue = m_expr.Compile().Invoke();
                return m_validationFunction(propertyValue);
            }
        }
    }
}
