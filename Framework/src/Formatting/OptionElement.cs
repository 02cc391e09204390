/*
 * Holds one parsed option as read-only data: a single-character name, whether it is switched on,
 * and an Expression parameter, all set once in the constructor.
 */
namespace Framework.Formatting
{
	internal class OptionElement : IObjectFormatterElement
	{
		public OptionElement(char name, bool isOn, Expression parameter)
		{
			this.name = name;
			this.parameter = parameter;
			this.isOn = isOn;
		}

		#region Properties

		public char Name
		{
			get { return this.name; }
		}

		public Expression Parameter
		{
			get { return this.parameter; }
		}

		public bool IsOn
		{
			get { return this.isOn; }
		}

		#endregion Properties

		#region Fields

		private readonly char name;
		private readonly Expression parameter;
		private readonly bool isOn;

		#endregion Fields
	}
}
