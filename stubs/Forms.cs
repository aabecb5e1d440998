// Stand-in for the host platform's API (forms, content database, logging, service locator):
// written from this project's callers only, plus the entries the host uses to drive them.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.ExperienceForms.Models;
using Sitecore.ExperienceForms.Processing;

namespace Sitecore
{
    public static class Context
    {
        /// <summary>
        /// The stub gives one fixed Database for the whole process, unlike Sitecore, where
        /// Context.Database follows the current site and request.
        /// </summary>
        public static Database Database { get; } = new Database();
    }
}

namespace Sitecore.Data
{
    public record ID(Guid Guid)
    {
        public static ID Parse(Guid guid)
        {
            return new ID(guid);
        }
    }

    public class Database
    {
        private readonly Dictionary<ID, Item> _items = new Dictionary<ID, Item>();

        public void AddItem(Item item)
        {
            _items[item.ID] = item;
        }

        public Item GetItem(ID id)
        {
            return _items.GetValueOrDefault(id);
        }
    }
}

namespace Sitecore.Data.Items
{
    public record Item(ID ID, string Name);
}

namespace Sitecore.Diagnostics
{
    public static class Log
    {
        public static void Warn(string message, object owner)
        {
            // The stub writes to the console, unlike Sitecore, which writes warnings through its
            // logging to the log files.
            Console.WriteLine($"WARN {owner?.GetType().Name}: {message}");
        }
    }
}

namespace Sitecore.DependencyInjection
{
    public interface IServicesConfigurator
    {
        void Configure(IServiceCollection serviceCollection);
    }

    public static class ServiceLocator
    {
        public static IServiceProvider ServiceProvider { get; set; }
    }
}

namespace Sitecore.ExperienceForms.Models
{
    public interface ISubmitActionData
    {
    }

    public class SubmitActionData : ISubmitActionData
    {
    }

    public interface IViewModel
    {
        string Name { get; }

        string FieldTypeItemId { get; }
    }
}

namespace Sitecore.ExperienceForms.Processing
{
    public class FormSubmitContext
    {
        public Guid FormId { get; set; }

        public IList<IViewModel> Fields { get; set; } = new List<IViewModel>();
    }
}

namespace Sitecore.ExperienceForms.Processing.Actions
{
    public abstract class SubmitActionBase<TParametersData>
    {
        protected SubmitActionBase(ISubmitActionData submitActionData)
        {
        }

        protected abstract bool Execute(TParametersData data, FormSubmitContext formSubmitContext);

        protected abstract bool TryParse(string value, out TParametersData target);

        /// <summary>
        /// The forms host's call on a submission: parses the action's parameters, then executes.
        /// </summary>
        public bool ExecuteAction(FormSubmitContext formSubmitContext, string parameters)
        {
            return TryParse(parameters, out var data) && Execute(data, formSubmitContext);
        }
    }
}

namespace Sitecore.ExperienceForms.Mvc.Models.Fields
{
    public abstract class FieldViewModel : IViewModel
    {
        public string Name { get; set; }

        public string FieldTypeItemId { get; set; }
    }

    public class InputViewModel<TValue> : FieldViewModel
    {
        public TValue Value { get; set; }

        public virtual string GetStringValue()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }

    public class CheckBoxViewModel : InputViewModel<bool>
    {
    }

    public class DateViewModel : InputViewModel<DateTime?>
    {
        public override string GetStringValue()
        {
            return Value?.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }

    public class NumberViewModel : InputViewModel<double?>
    {
    }

    public class ListViewModel : FieldViewModel
    {
        public List<string> Value { get; set; }
    }
}
