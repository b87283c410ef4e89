using System;

namespace JetBrains.Annotations
{
    /// <summary>
    ///     Indicates that marked element should be localized or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form sets Required to true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        /// <summary>
        /// Passing false marks an element that should not be localized.
        /// </summary>
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        /// <summary>
        ///     Gets a value indicating whether a element should be localized.
        ///     <value>
        ///         <c>true</c> if a element should be localized; otherwise, <c>false</c>.
        ///     </value>
        /// </summary>
        public bool Required { get; }
    }

    /// <summary>
    ///     Indicates that the marked symbol is used implicitly
    ///     (e.g. via reflection, in external library), so this symbol
    ///     will not be marked as unused (as well as by other usage inspections).
    /// </summary>
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        /// <summary>
        /// Comment stays null when the parameterless constructor is used.
        /// </summary>
        public PublicAPIAttribute([NotNull] string comment)
        {
            Comment = comment;
        }

        [CanBeNull] public string Comment { get; }
    }

    /// <summary>
    /// Marks a method whose return value callers should not discard. Justification is optional and
    /// stays null when omitted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MustUseReturnValueAttribute : Attribute
    {
        public MustUseReturnValueAttribute()
        {
        }

        public MustUseReturnValueAttribute([NotNull] string justification)
        {
            Justification = justification;
        }

        [CanBeNull] public string Justification { get; }
    }

    /// <summary>
    /// A marker with no members, whose meaning lies only in the element it is applied to.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.Method |
        AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct |
        AttributeTargets.GenericParameter)]
    public sealed class ProvidesContextAttribute : Attribute
    {
    }

    /// <summary>
    /// A marker with no members, limited to methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute
    {
    }

    /// <summary>
    ///     Used to mark a method that should be used to create macros expansions
    ///     with up to individually configurable count of parameters
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class MacroAttribute : Attribute
    {
        /// <summary>
        /// Expression and Target are optional and may stay null; Editable defaults to 0.
        /// </summary>
        [CanBeNull] public string Expression { get; set; }
        public int Editable { get; set; }

        [CanBeNull] public string Target { get; set; }
    }

    /// <summary>
    /// Name stays null when the parameterless constructor is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field |
                    AttributeTargets.Property)]
    public sealed class HtmlElementAttributesAttribute : Attribute
    {
        public HtmlElementAttributesAttribute()
        {
        }

        public HtmlElementAttributesAttribute([NotNull] string name)
        {
            Name = name;
        }

        [CanBeNull] public string Name { get; }
    }

    /// <summary>
    ///     Describes an HTML attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HtmlAttributeValueAttribute : Attribute
    {
        /// <summary>
        /// The only constructor takes a name, so Name is always assigned here.
        /// </summary>
        public HtmlAttributeValueAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull] public string Name { get; }
    }

    /// <summary>
    /// A marker limited to methods and parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }

    /// <summary>
    ///     Marks that the attribute is collections access operator.
    ///     The access type parameter should be specified as property of the attribute.
    ///     Usually array and collection indexer operators usages should be marked with the attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class CollectionAccessAttribute : Attribute
    {
        public CollectionAccessAttribute(CollectionAccessType collectionAccessType)
        {
            // The access type is fixed at construction because the property has no setter.
            CollectionAccessType = collectionAccessType;
        }

        /// <summary>
        ///     Gets a value indicating how the collection is accessed
        /// </summary>
        public CollectionAccessType CollectionAccessType { get; }
    }

    /// <summary>
    ///     Indicates that the marked method is assertion method, i.e. it halts control flow if
    ///     one of the conditions is satisfied. To set the condition, mark one of the parameters with
    ///     <see cref="AssertionConditionAttribute" /> attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AssertionMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Pairs with AssertionMethodAttribute by marking the parameter whose value decides whether
    /// control flow halts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AssertionConditionAttribute : Attribute
    {
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            // The condition type is fixed at construction because the property has no setter.
            ConditionType = conditionType;
        }

        /// <summary>
        ///     Gets the condition type
        /// </summary>
        public AssertionConditionType ConditionType { get; }
    }

    /// <summary>
    /// The Obsolete attribute makes every use raise a compiler warning naming the replacement
    /// annotation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Obsolete("Use [ContractAnnotation('=> halt')] instead")]
    public sealed class TerminatesProgramAttribute : Attribute
    {
    }

    /// <summary>
    ///     Attribute allowing to cover LINQ additional methods for advanced contract inspections
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LinqTunnelAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates that the IEnumerable, passed as parameter,
    ///     is not enumerated
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NoEnumerationAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates the marked parameter is a RegexPattern
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RegexPatternAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a member whose named parameter is a format string, so analysis can check the arguments
    /// against it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property |
                    AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// formatParameterName must match a parameter name of the marked member.
        /// </summary>
        public StringFormatMethodAttribute([NotNull] string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// The setter is private, so only the constructor assigns this.
        /// </summary>
        [NotNull] public string FormatParameterName { get; private set; }
    }

    /// <summary>
    ///     For a parameter that is expected to be one of the limited set of values.
    ///     Specify fields of static class as argument string
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property,
        AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// Name identifies the static class whose fields list the allowed values.
        /// </summary>
        public ValueProviderAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull] public string Name { get; }
    }

    /// <summary>
    ///     Indicates that the function argument should be string literal and match one
    ///     of the parameters of the caller function.For example, ReSharper annotates
    ///     the parameter of <see cref="System.ArgumentNullException" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates that the method is contained in a type that implements
    ///     System.ComponentModel.INotifyPropertyChanged interface and this method
    ///     is used to notify that some property value changed
    /// </summary>
    /// <remarks>
    ///     The method should be non-static and conform to one of the supported signatures:
    ///     <list>
    ///         <item>
    ///             <c>NotifyChanged(string)</c>
    ///         </item>
    ///         <item>
    ///             <c>NotifyChanged(params string[])</c>
    ///         </item>
    ///         <item>
    ///             <c>NotifyChanged{T}(Expression{Func{T}})</c>
    ///         </item>
    ///         <item>
    ///             <c>NotifyChanged{T,U}(Expression{Func{T,U}})</c>
    ///         </item>
    ///         <item>
    ///             <c>SetProperty{T}(ref T, T, string)</c>
    ///         </item>
    ///     </list>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        /// <summary>
        /// ParameterName stays null when the parameterless constructor is used.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName)
        {
            ParameterName = parameterName;
        }

        [CanBeNull] public string ParameterName { get; }
    }

    /// <summary>
    /// Marks a parameter, such as a delegate or enumerable, that is used only during the call and
    /// not kept afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates that value of the marked type (or its derivatives)
    ///     cannot be compared using '==' or '!=' operators and <c>Equals()</c>
    ///     should be used instead. However, using '==' or '!=' for comparison
    ///     with <c>null</c> is always permitted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates that the collection element value could be <c>null</c> sometimes,
    ///     so the check for <c>null</c> is necessary before its usage.
    ///     For example:<code>
    /// [ItemCanBeNull]
    /// public object[] GetArray() { return null; }
    /// 
    /// [ItemCanBeNull]
    /// public IEnumerable{string} FilterNames(IEnumerable{string} names)
    /// {
    ///   foreach (var name in names)   // Warning: Possible 'null' assignment
    ///   if (name != null) yield return name;
    /// }
    /// </code>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates that the collection element value can never be <c>null</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }
}
