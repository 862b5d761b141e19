/*
 * Describes a dialog to show by a Type string and a Parameters object whose shape is left open,
 * since object accepts any value.
 */
using System;

namespace GarmeVan.Configuration
{
    public class ShowDialogActionConfig
	{
        #region Fields (2)

        private object parameters;
        private string type;

        #endregion Fields

        #region Properties (2)

        public object Parameters
        {
            get { return this.parameters; }
            set { this.parameters = value; }
        }

        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        #endregion Properties
    }
}
