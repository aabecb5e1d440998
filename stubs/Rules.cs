// Stand-in for the host platform's API (rule engine, segmentation predicates): written from this
// project's callers only, plus the binder, locator and context the host hands to them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.Framework.Rules
{
    public interface IRuleExecutionContext
    {
        T Fact<T>();
    }

    public class RuleExecutionContext : IRuleExecutionContext
    {
        private readonly object[] _facts;

        public RuleExecutionContext(params object[] facts)
        {
            _facts = facts;
        }

        public T Fact<T>()
        {
            return _facts.OfType<T>().FirstOrDefault();
        }
    }

    public interface ICondition
    {
        bool Evaluate(IRuleExecutionContext context);
    }
}

namespace Sitecore.XConnect.Segmentation.Predicates
{
    public interface IContactSearchQueryFactory
    {
    }
}

namespace Sitecore.XConnect.Segmentation.ExpressionBuilder
{
    public interface IPropertyBinder
    {
        void Bind(object instance, IReadOnlyDictionary<string, string> properties);
    }

    /// <summary>
    /// Sets each named public property of the instance to its text value.
    /// </summary>
    public class PropertyBinder : IPropertyBinder
    {
        public void Bind(object instance, IReadOnlyDictionary<string, string> properties)
        {
            foreach (var property in properties)
            {
                instance.GetType().GetProperty(property.Key).SetValue(instance, property.Value);
            }
        }
    }

    public record PredicateDescriptor(Type Type);

    public interface IPredicateDescriptorLocator
    {
        PredicateDescriptor GetDescriptor(Guid id);
    }

    /// <summary>
    /// Maps descriptor ids to predicate types; an unknown id gives null.
    /// </summary>
    public class PredicateDescriptorLocator : IPredicateDescriptorLocator
    {
        private readonly IReadOnlyDictionary<Guid, Type> _types;

        public PredicateDescriptorLocator(IReadOnlyDictionary<Guid, Type> types)
        {
            _types = types;
        }

        public PredicateDescriptor GetDescriptor(Guid id)
        {
            return _types.TryGetValue(id, out var type) ? new PredicateDescriptor(type) : null;
        }
    }
}

namespace Sitecore.XConnect.Segmentation.ExpressionBuilder.PredicateFactory
{
    public class DefaultPredicateFactory
    {
        public DefaultPredicateFactory(IPropertyBinder propertyBinder, IPredicateDescriptorLocator descriptorLocator)
        {
            PropertyBinder = propertyBinder;
            DescriptorLocator = descriptorLocator;
        }

        protected IPropertyBinder PropertyBinder { get; }

        protected IPredicateDescriptorLocator DescriptorLocator { get; }

        /// <summary>
        /// Makes the descriptor's type with its parameterless constructor and binds the properties.
        /// </summary>
        public virtual object Create(Guid descriptorId, IReadOnlyDictionary<string, string> properties)
        {
            var predicate = Activator.CreateInstance(DescriptorLocator.GetDescriptor(descriptorId).Type);
            PropertyBinder.Bind(predicate, properties);
            return predicate;
        }
    }
}
