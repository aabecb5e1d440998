/*
 * Marks conditions that LogEnabledPredicateFactory constructs with its own logger.
 */
using Microsoft.Extensions.Logging;
using Sitecore.Framework.Rules;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    public interface ILoggableCondition : ICondition
    {
        ILogger Logger { get; }
    }
}
