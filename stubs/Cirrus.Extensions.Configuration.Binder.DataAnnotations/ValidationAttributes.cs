// Stand-in for the Cirrus configuration-binder data-annotations library, which this repository
// doesn't hold: the conditional-required and nested-object validation attributes that the options use.
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Cirrus.Extensions.Configuration.Binder.DataAnnotations
{
    /// <summary>The property is required when the property named <c>requiredValue</c> equals <c>value</c>.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class RequiredIfAttribute : ValidationAttribute
    {
        private readonly string requiredValue;
        private readonly object[] values;

        public RequiredIfAttribute(string requiredValue, object value) : this(requiredValue, new[] { value })
        {
        }

        protected RequiredIfAttribute(string requiredValue, object[] values)
        {
            this.requiredValue = requiredValue;
            this.values = values;
        }

        public override bool RequiresValidationContext => true;

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            var other = validationContext.ObjectType.GetProperty(requiredValue)
                ?? throw new ArgumentException($"No property {requiredValue} on {validationContext.ObjectType}.");
            var otherValue = other.GetValue(validationContext.ObjectInstance);
            if (!values.Any(v => Equals(v, otherValue)) || value is not null && value is not string { Length: 0 })
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(
                ErrorMessage ?? $"{validationContext.MemberName} is required when {requiredValue} is {otherValue}.",
                validationContext.MemberName is null ? null : new[] { validationContext.MemberName });
        }
    }

    /// <summary>The property is required when the property named <c>requiredValue</c> equals any of <c>anyValue</c>.</summary>
    public class RequiredIfAnyAttribute : RequiredIfAttribute
    {
        public RequiredIfAnyAttribute(string requiredValue, object[] anyValue) : base(requiredValue, anyValue)
        {
        }
    }

    /// <summary>Validates the data annotations of the object (or of each item of the collection) the property holds.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ValidateObjectAttribute : ValidationAttribute
    {
        public override bool RequiresValidationContext => true;

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (value is null)
            {
                return ValidationResult.Success;
            }

            var items = value is IEnumerable enumerable and not string ? enumerable.Cast<object>() : new[] { value };
            var results = new List<ValidationResult>();
            foreach (var item in items.Where(i => i is not null))
            {
                Validator.TryValidateObject(item, new ValidationContext(item), results, validateAllProperties: true);
            }

            if (results.Count == 0)
            {
                return ValidationResult.Success;
            }

            var name = validationContext.MemberName ?? validationContext.DisplayName;
            return new ValidationResult(
                $"{name}: {string.Join(" ", results.Select(r => r.ErrorMessage))}",
                validationContext.MemberName is null ? null : new[] { validationContext.MemberName });
        }
    }
}
