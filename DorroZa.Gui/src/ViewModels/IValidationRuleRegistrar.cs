/*
 * Registers a rule that pairs an expression yielding a TResult with a function turning that value
 * into a string.
 */
using System;
using System.Linq.Expressions;

namespace DorroZa.Gui.ViewModels
{
    public interface IValidationRuleRegistrar
    {
        void AddRule<TResult>(
            Expression<Func<TResult>> expr,
            Func<TResult, string> validationFunction);
    }
}
