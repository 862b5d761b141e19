/*
 * Pairs a Direction with a Target for a select-element action; both are stored as given and read
 * back unchanged, with no check that the combination makes sense.
 */
namespace GarmeVan.Configuration
{
    public class SelectScreenReaderElementActionConfig
	{
        #region Fields (2)

        private ScreenReaderSelectElementDirection direction;
        private ScreenReaderSelectElementTarget target;

        #endregion Fields

        #region Properties (2)

        public ScreenReaderSelectElementDirection Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        public ScreenReaderSelectElementTarget Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        #endregion Properties
    }
}
