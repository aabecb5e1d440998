/*
 * Creates rule predicates from descriptor ids and gives each type that implements
 * ILoggableCondition the factory's logger through its constructor. Create resolves the
 * descriptor's type. Loggable types are built by reflection with the logger and then have their
 * properties bound, while all other types go through the base DefaultPredicateFactory. Whether a
 * type is loggable is worked out once and kept in a static cache that every factory instance
 * shares.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;
using Sitecore.XConnect.Segmentation.ExpressionBuilder;
using Sitecore.XConnect.Segmentation.ExpressionBuilder.PredicateFactory;

namespace Sitecore.GenericPersonalization.Rules.XConnect
{
    public class LogEnabledPredicateFactory : DefaultPredicateFactory
    {
        #region Statics

        /// <summary>
        /// Keyed by the type's full name; each value records whether that type implements
        /// ILoggableCondition.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> _logMappingCache = new ConcurrentDictionary<string, bool>();

        #endregion

        #region Readonly members

        private readonly ILogger _logger;

        #endregion

        #region Constructors

        public LogEnabledPredicateFactory(IPropertyBinder propertyBinder,
                                          IPredicateDescriptorLocator descriptorLocator,
                                          ILogger logger) : base(propertyBinder, descriptorLocator)
        {
            // A null logger is rejected here, so every loggable predicate built later receives a
            // non-null logger.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        public override object Create(Guid descriptorId, IReadOnlyDictionary<string, string> properties)
        {
            // A null descriptor, or a descriptor without a type, ends in an ArgumentException that
            // names the id.
            var predicateType = this.DescriptorLocator.GetDescriptor(descriptorId)?.Type;
            if (predicateType == null)
            {
                throw new ArgumentException($"Undefined predicate type with ID '{descriptorId}'.", nameof(descriptorId));
            }

            if (IsLoggableCondition(predicateType))
            {
                return CreatePredicateWithLogger(predicateType, this._logger, properties);
            }

            // Types that do not implement ILoggableCondition, such as AreaAndKeyMatches, are built
            // by the base factory.
            return CreatePredicateDefault(descriptorId, properties);
        }

        protected virtual object CreatePredicateDefault(Guid descriptorId, IReadOnlyDictionary<string, string> properties)
        {
            return base.Create(descriptorId, properties);
        }

        protected virtual object CreatePredicateWithLogger(Type predicateType, ILogger logger, IReadOnlyDictionary<string, string> properties)
        {
            object predicateInstance;
            try
            {
                // Instantiate class with reflection
                // During instantiation ILogger will be injected into it
                predicateInstance = Activator.CreateInstance(predicateType, logger);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to instantiate predicate instance of type '{predicateType.FullName}'. " +
                                            "Ensure corresponding class have a constructor which accepts 'ILogger' only.",
                                            nameof(predicateType),
                                            ex);
            }

            // Bind any provided properties
            if (properties != null && properties.Any())
            {
                // Binding after construction sets values such as AreaName, Key or OperatorId on
                // the new instance; a null or empty dictionary leaves the constructor defaults.
                base.PropertyBinder.Bind(predicateInstance, properties);
            }

            return predicateInstance;
        }

        #region Helpers

        private static bool IsLoggableCondition(Type predicateType)
        {
            if (predicateType == null)
            {
                return false;
            }

            // Cache mapping info per type name in ConcurrentDictionary
            if (_logMappingCache.TryGetValue(predicateType.FullName, out bool isLoggable))
            {
                return isLoggable;
            }

            // GetInterfaces includes inherited interfaces, so subclasses of ConditionBase match
            // through their base class.
            var isLoggableToAdd = predicateType.GetInterfaces().Any(@interface => @interface == typeof(ILoggableCondition));
            // If two threads race, GetOrAdd keeps the first stored value; both compute the same
            // answer for the same type.
            isLoggable = _logMappingCache.GetOrAdd(predicateType.FullName, isLoggableToAdd);
            return isLoggable;
        }

        #endregion
    }
}
