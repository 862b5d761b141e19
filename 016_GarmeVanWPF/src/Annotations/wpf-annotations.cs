using System;

#pragma warning disable 1591
#pragma warning disable 675
#pragma warning disable RCS1090

namespace GarmeVan.WPF.Annotations {
	/// <summary>
	/// Indicates that the value of the marked element can never be null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
		AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event |
		AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
	public sealed class NotNullAttribute : Attribute {
	}

	/// <summary>
	/// Indicates that marked parameter should be a message template literal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class StructuredMessageTemplateAttribute : Attribute {
	}

	/// <summary>
	/// Indicates that marked parameter is a value provider.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
		AllowMultiple = true)]
	public sealed class ValueProviderAttribute : Attribute {
		/// <summary>
		/// Name is stored as given; NotNull is declarative only, so a null argument is accepted and
		/// kept. AllowMultiple lets one member name several providers.
		/// </summary>
		public ValueProviderAttribute([NotNull] string name) => Name = name;

		/// <summary>
		/// Name of type providing values
		/// </summary>
		[NotNull]
		public string Name { get; }
	}

	/// <summary>
	/// Indicates that marked parameter is a name of a parameter of the calling method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InvokerParameterNameAttribute : Attribute {
	}

	/// <summary>
	/// Indicates whether the marked element should be localized.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizationRequiredAttribute : Attribute {
		/// <summary>
		/// The parameterless form means localization is required, by forwarding true to the other
		/// constructor.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true) {
		}

		/// <summary>
		/// Passing false marks an element as explicitly not needing localization, which differs
		/// from leaving the attribute off.
		/// </summary>
		public LocalizationRequiredAttribute(bool required) => Required = required;

		/// <summary>
		/// Set only by the constructors and read-only afterwards.
		/// </summary>
		public bool Required { get; }
	}

	/// <summary>
	/// Indicates that classes or structures should not be compared for equality (==, !=) operator.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute {

	}

	/// <summary>
	/// Indicates that types marked with the annotated attribute should derive from the given base type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute {
		/// <summary>
		/// The class is marked with itself, so every type it is placed on must derive from
		/// Attribute; AllowMultiple allows several required base types on one class.
		/// </summary>
		public BaseTypeRequiredAttribute([NotNull] Type baseType) => BaseType = baseType;

		/// <summary>
		/// Holds the Type exactly as passed; nothing here checks that the marked class really
		/// derives from it.
		/// </summary>
		[NotNull]
		public Type BaseType { get; }
	}

	/// <summary>
	/// Indicates that the marked delegate parameter is invoked while the method executes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InstantHandleAttribute : Attribute {
		/// <summary>
		/// False unless given as a named argument where the attribute is applied, since it has a
		/// public setter and no constructor sets it.
		/// </summary>
		public bool RequireAwait { get; set; }
	}

	/// <summary>
	/// Indicates that the marked method does not have any observable side-effects.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PureAttribute : Attribute {

	}
	/// <summary>
	/// Indicates that the marked delegate parameter is expected to be a static lambda.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class RequireStaticDelegateAttribute : Attribute {
		/// <summary>
		/// Gets or sets value indicating whether attribute should trigger compiler errors instead of warnings
		/// </summary>
		public bool IsError { get; set; }
	}

	/// <summary>
	/// Has no members and only methods may carry it, so its presence is the whole signal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class SourceTemplateAttribute : Attribute {
	}


	/// <summary>
	/// Indicates AspMvc Area Master Layout location format,
	/// allows to use it for shared layouts in implicit form. For example: AspMvcAreaMasterLocationFormat("Views/{2}/Shared/Layout.cshtml")
	/// Where: 0 - Controller, 1 - Action, 2 - Area
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/controllers/areas
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
		AllowMultiple = true)]
	public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute {
		/// <summary>
		/// Copies the format text unchanged; no placeholder is substituted or validated here.
		/// </summary>
		public AspMvcAreaMasterLocationFormatAttribute([NotNull] string format) => Format = format;

		/// <summary>
		/// Declared non-null only by annotation; a null passed to the constructor is stored as is.
		/// </summary>
		[NotNull]
		public string Format { get; }
	}

	/// <summary>
	/// Indicates AspMvc Area Partial View location format,
	/// allows to use it for partial views in implicit form. For example: AspMvcAreaPartialViewLocationFormat("Views/{2}/{1}/{0}.cshtml"),
	/// Where: 0 - Controller, 1 - Action, 2 - Area
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/controllers/areas
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
		AllowMultiple = true)]
	public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute {
		/// <summary>
		/// Same shape as the other location format attributes: the constructor stores the string in
		/// Format and does nothing else.
		/// </summary>
		public AspMvcAreaPartialViewLocationFormatAttribute([NotNull] string format) => Format = format;

		/// <summary>
		/// Read-only, so the format cannot change after the attribute instance is created.
		/// </summary>
		[NotNull]
		public string Format { get; }
	}

	/// <summary>
	/// Indicates AspMvc Area View location format,
	/// allows to use it for views in implicit form. For example: AspMvcAreaViewLocationFormat("Views/{2}/{1}/{0}.cshtml")
	/// Where: 0 - Controller, 1 - Action, 2 - Area
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/controllers/areas
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
		AllowMultiple = true)]
	public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute {
		/// <summary>
		/// AllowMultiple lets an assembly, property or field carry several view formats, each a
		/// separate instance with its own Format.
		/// </summary>
		public AspMvcAreaViewLocationFormatAttribute([NotNull] string format) => Format = format;

		/// <summary>
		/// Returned verbatim, including any braces, since no formatting call is made on it in this
		/// class.
		/// </summary>
		[NotNull]
		public string Format { get; }
	}

	/// <summary>
	/// Indicates AspMvc Master Layout location format,
	/// allows to use it for shared layouts in implicit form. For example: AspMvcMasterLocationFormat("~/Views/{1}/{0}.cshtml")
	/// Where: 0 - Controller, 1 - Action
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/views/layout
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
		AllowMultiple = true)]
	public sealed class AspMvcMasterLocationFormatAttribute : Attribute {
		/// <summary>
		/// Unlike the area variants, this constructor takes no area argument either; the only state
		/// is the single format string.
		/// </summary>
		public AspMvcMasterLocationFormatAttribute([NotNull] string format) => Format = format;

		/// <summary>
		/// Never written after construction, since there is no setter.
		/// </summary>
		[NotNull]
		public string Format { get; }
	}

	/// <summary>
	/// Indicates AspMvc Partial View location format,
	/// allows to use it for partial views in implicit form. For example: AspMvcPartialViewLocationFormat("Views/{1}/{0}.cshtml")
	/// Where: 0 - Controller, 1 - Action
	/// </summary>
	/// <remarks>
	///  https://docs.microsoft.com/en-us/aspnet/core/mvc/views/layout
	///  https://docs.microsoft.com/en-us/aspnet/core/mvc/views/partial
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
		AllowMultiple = true)]
	public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute {
		/// <summary>
		/// Stores the partial view format string; no path checking or file lookup happens at
		/// construction.
		/// </summary>
		public AspMvcPartialViewLocationFormatAttribute([NotNull] string format) => Format = format;

		/// <summary>
		/// Holds the text passed to the constructor, unchanged.
		/// </summary>
		[NotNull]
		public string Format { get; }
	}

	/// <summary>
	/// Indicates AspMvc View location format,
	/// allows to use it for views in implicit form. For example: AspMvcViewLocationFormat("Views/{1}/{0}.cshtml")
	/// Where: 0 - Controller, 1 - Action
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/views/layout
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/views/razor
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
		AllowMultiple = true)]
	public sealed class AspMvcViewLocationFormatAttribute : Attribute {
		/// <summary>
		/// Last of the location format attributes: one string argument, copied into Format, no
		/// other members.
		/// </summary>
		public AspMvcViewLocationFormatAttribute([NotNull] string format) => Format = format;

		/// <summary>
		/// Getter only; the value is fixed when the attribute instance is created.
		/// </summary>
		[NotNull]
		public string Format { get; }
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC 
	/// master. Use this attribute for custom wrappers similar to 
	/// <c>System.Web.Mvc.Controller.View(String, String)</c>
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/en-us/aspnet/core/mvc/views/layout#specifying-a-layout
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC model type. 
	/// Use this attribute for custom wrappers similar to 
	/// <c>System.Web.Mvc.Controller.View(String, Object)</c>
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. Allows disabling all inspections
	/// for MVC views within a class or a method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSuppressViewErrorAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC display template. 
	/// Use this attribute for custom wrappers similar to 
	/// <c>System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(HtmlHelper, String)</c>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC editor template. 
	/// Use this attribute for custom wrappers similar to 
	/// <c>System.Web.Mvc.Html.EditorExtensions.EditorForModel(HtmlHelper, String)</c>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC template. 
	/// Use this attribute for custom wrappers similar to
	/// <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcTemplateAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC view component. 
	/// Use this attribute for custom wrappers similar to
	/// <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String)</c>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcViewComponentAttribute : Attribute {
	}

	/// <summary>
	/// ASP.NET MVC attribute. When applied to a parameter of an attribute, 
	/// indicates that this parameter is an MVC action name.
	/// </summary>
	/// <example>
	/// <code>
	/// [ActionName("Foo")]
	/// public ActionResult Login(string returnUrl) {
	///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
	///   return RedirectToAction("Bar"); // Error: Cannot resolve action
	/// }
	/// </code>
	/// </example>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
	public sealed class AspMvcActionSelectorAttribute : Attribute {
	}

	/// <summary>
	/// Indicates that the marked parameter, field, or property is a value of an HTML attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class HtmlAttributeValueAttribute : Attribute {
		/// <summary>
		/// The marked parameter, field or property gets the attribute name stored here, exactly as
		/// passed and without any check for empty text.
		/// </summary>
		public HtmlAttributeValueAttribute([NotNull] string name) => Name = name;

		/// <summary>
		/// Read-only and the only state of this class.
		/// </summary>
		[NotNull]
		public string Name { get; }
	}
}
