/*
 * Holds one row-coloring rule for log output: an NLog condition plus font color, background color,
 * style and weight. CheckCondition tests a log event against that condition, and the shared
 * Default instance has no condition and "Empty" colors.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using NLog.Config;
using NLog.Conditions;
using NLog;
namespace SensorTester.Helper
{
    [NLog.Config.NLogConfigurationItem]
    public class WpfRichTextBoxRowColoringRule
    {
        /// <summary>
        /// Default is built once, on first use of the type, through the parameterless constructor.
        /// </summary>
        static WpfRichTextBoxRowColoringRule()
        {
            Default = new WpfRichTextBoxRowColoringRule();
        }

        public WpfRichTextBoxRowColoringRule()
            : this(null, "Empty", "Empty", FontStyles.Normal, FontWeights.Normal)
        {

        }

        public WpfRichTextBoxRowColoringRule(string condition, string fontColor, string backColor, FontStyle fontStyle, FontWeight fontWeight)
        {
            this.Condition = condition;
            this.FontColor = fontColor;
            this.BackgroundColor = backColor;
            this.Style = fontStyle;
            this.Weight = fontWeight;
        }

        public WpfRichTextBoxRowColoringRule(string condition, string fontColor, string backColor)
        {
            this.Condition = condition;
            this.FontColor = fontColor;
            this.BackgroundColor = backColor;
            this.Style = FontStyles.Normal;
            this.Weight = FontWeights.Normal;
        }

        public static WpfRichTextBoxRowColoringRule Default { get; private set; }

        [RequiredParameter]
        public ConditionExpression Condition { get; set; }

        [DefaultValue("Empty")]
        public string FontColor { get; set; }

        [DefaultValue("Empty")]
        public string BackgroundColor { get; set; }
        public FontStyle Style { get; set; }
        public FontWeight Weight { get; set; }

        /// <summary>
        /// Condition must be set before this is called. Evaluate returns an object, and only a
        /// boxed true equals true, so null or any other result counts as no match.
        /// </summary>
        public bool CheckCondition(LogEventInfo logEvent)
        {
            return true.Equals(Condition.Evaluate(logEvent));
        }
    }
}
