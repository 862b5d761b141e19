/*
 * Turns a JSON object holding Rows of positional field arrays into typed row objects by calling a
 * row constructor through reflection. Each field is converted with the generic Extensions.ToObject
 * method to the type of the matching constructor parameter, so field order must match parameter
 * order.
 */
namespace GarmeVan.Common.Contracts
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public class ContentProjectConfiguration
    {
        #region properties
        public JObject Data { get; set; }

        public Guid Version { get; set; }
        #endregion

        #region methods
        public TRow[] GetRows<TRow>(JsonSerializer serializer) where TRow : class
        {
            var collection = Data.ToObject<SettingsCollection>(serializer);

            var rows = new List<TRow>();

            if (collection.Rows != null && collection.Rows.Length > 0)
            {
                // Picks the first constructor whose parameter count equals the first row's field
                // count; First throws InvalidOperationException if none matches. Every row is then
                // built with that constructor.
                var parameterlessConstructor = typeof(TRow).GetConstructors().First(c => c.GetParameters().Length == collection.Rows[0].Fields.Count);

                // Takes the first public static method named ToObject on Extensions and closes it
                // over each parameter type inside the loop.
                var converter = typeof(Extensions).GetMethods(BindingFlags.Public | BindingFlags.Static).First(a => a.Name == nameof(Extensions.ToObject));

                var arguments = new object[parameterlessConstructor.GetParameters().Length];

                var dataRows = collection.Rows;

                foreach (var dataRow in dataRows)
                {
                    int currentField;

                    for (currentField = 0; currentField < parameterlessConstructor.GetParameters().Length; currentField++)
                    {
                        var pair = dataRow.Fields[currentField];
                        var param = parameterlessConstructor.GetParameters()[currentField];
                        // For example, a row ["Title", 3] with a (string, int) constructor calls
                        // ToObject<string> and then ToObject<int>.
                        var result = converter.MakeGenericMethod(param.ParameterType).Invoke(null, new object[] { pair });
                        arguments[currentField] = result;
                    }

                    rows.Add((TRow)parameterlessConstructor.Invoke(arguments));
                }
            }

            // Null or empty Rows give an empty array.
            return rows.ToArray();
        }
        #endregion

        #region nested types
        [AttributeUsage(AttributeTargets.Property)]
        public sealed class OrderAttribute : Attribute
        {
            #region fields
            private readonly int order;
            #endregion

            #region constructors
            /// <summary>
            /// Without an argument the compiler supplies the source line where the attribute is
            /// applied, so properties declared lower get larger Order values.
            /// </summary>
            public OrderAttribute([CallerLineNumber] int order = 0)
            {
                this.order = order;
            }
            #endregion

            #region properties
            public int Order => this.order;
            #endregion
        }

        private class SettingsRow
        {
            #region fields
            public JArray Fields;
            #endregion
        }

        private class SettingsCollection
        {
            #region fields
            public SettingsRow[] Rows;
            #endregion
        }
        #endregion
    }
}
