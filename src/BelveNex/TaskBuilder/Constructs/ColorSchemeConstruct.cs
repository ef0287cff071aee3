/*
 * Holds one named set of WPF colors for the task builder display, with one color for each display
 * element and state, such as step text, selection, running, error, breakpoint, find match,
 * comments, regions, columns and block delimiters. Presets are created only by the static
 * GetColorScheme method. It parses a name into the ColorScheme enum and runs the private
 * constructor, whose switch fills in every color for the matching preset or falls through to its
 * default branch. PresetColorSchemes lists the enum names that GetColorScheme accepts. Duplicate
 * copies every color into a new instance that has a new name. The properties carry DataMember and
 * XmlElement attributes, and Name is marked XmlAttribute, so an XML serializer writes each color
 * as a child element and the name as an attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using AutoMate.TaskBuilder;

namespace BelveNex.TaskBuilder.Constructs
{
    /// <summary>
    /// A construct representing a task builder display color scheme.
    /// </summary>
    public class ColorSchemeConstruct
    {
        #region Member Variables
        /// <summary>
        /// Foreground (text) colors come first. Instances made with the parameterless constructor
        /// keep default(Color) in every color field until a setter or Duplicate assigns one,
        /// because only the private preset constructor fills them all.
        /// </summary>
        private Color m_StepForegroundColor;
        private Color m_StepExpressionForegroundColor;
        private Color m_SelectedStepForegroundColor;
        private Color m_DisabledStepForegroundColor;
        private Color m_LabelForegroundColor;
        private Color m_StepIndexForegroundColor;
        private Color m_CommentForegroundColor;
        private Color m_RegionForegroundColor;
        private Color m_BreakpointForegroundColor;
        /// <summary>
        /// This and the error foreground below are White in every preset the private constructor
        /// builds, so the presets differ only in the backgrounds behind running and failed steps.
        /// </summary>
        private Color m_StepRunningForegroundColor;
        private Color m_StepErrorForegroundColor;
        
        /// <summary>
        /// Background colors follow. Each one is paired in the presets with a foreground above, for
        /// example StepErrorBackgroundColor with StepErrorForegroundColor, but nothing in this
        /// class enforces that pairing.
        /// </summary>
        private Color m_StepBackgroundColor;
        private Color m_StepRunningBackgroundColor;
        private Color m_SelectedStepBackgroundColor;
        private Color m_StepErrorBackgroundColor;
        private Color m_StepBreakpointBackgroundColor;
        private Color m_BreakpointBackgroundColor;
        private Color m_DisabledStepBackgroundColor;
        private Color m_RegionBackgroundColor;
        private Color m_CommentBackgroundColor;
        private Color m_StepIndexColumnBackgroundColor;
        /// <summary>
        /// Every preset sets this to Gainsboro, and the ancestor-selected background below to
        /// WhiteSmoke, so only custom or duplicated schemes vary them.
        /// </summary>
        private Color m_InactiveSelectedBackgroundColor;
        private Color m_AncestorSelectedBackgroundColor;
        private Color m_BreakpointColumnBackgroundColor;
        /// <summary>
        /// The find-match colors are Black on Yellow in every preset.
        /// </summary>
        private Color m_FindForegroundColor;
        private Color m_FindBackgroundColor;
        /// <summary>
        /// SkyBlue in every preset branch. It is a single color rather than a foreground and
        /// background pair.
        /// </summary>
        private Color m_BlockDelimiterColor;

        /// <summary>
        /// Starts as an empty string, so an instance from the parameterless constructor has a
        /// non-null Name until one is assigned. The preset constructor replaces it with the enum
        /// member's text.
        /// </summary>
        private string m_Name = string.Empty;
        #endregion

        //##########################################################################################################
        #region Properties
        /// <summary>
        /// The color value for StepForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepForegroundColor 
        { 
            get { return m_StepForegroundColor; }
            set
            {
                // The comparison only decides whether to assign. No event, validation or other
                // side effect runs in either case, so any Color value is accepted and stored as
                // given. The same pattern repeats in every property of this class.
                if (m_StepForegroundColor != value)
                    m_StepForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepExpressionForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepExpressionForegroundColor 
        { 
            get { return m_StepExpressionForegroundColor; }
            set
            {
                if (m_StepExpressionForegroundColor != value)
                    m_StepExpressionForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for SelectedStepForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color SelectedStepForegroundColor 
        { 
            get { return m_SelectedStepForegroundColor; }
            set
            {
                if (m_SelectedStepForegroundColor != value)
                    m_SelectedStepForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for DisabledStepForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color DisabledStepForegroundColor 
        { 
            get { return m_DisabledStepForegroundColor; }
            set
            {
                if (m_DisabledStepForegroundColor != value)
                    m_DisabledStepForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for LabelForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color LabelForegroundColor 
        { 
            get { return m_LabelForegroundColor; }
            set
            {
                if (m_LabelForegroundColor != value)
                    m_LabelForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepIndexForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepIndexForegroundColor 
        { 
            get { return m_StepIndexForegroundColor; }
            set
            {
                if (m_StepIndexForegroundColor != value)
                    m_StepIndexForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for CommentForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color CommentForegroundColor 
        { 
            get { return m_CommentForegroundColor; }
            set
            {
                if (m_CommentForegroundColor != value)
                    m_CommentForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for RegionForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color RegionForegroundColor 
        { 
            get { return m_RegionForegroundColor; }
            set
            {
                if (m_RegionForegroundColor != value)
                    m_RegionForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for BreakpointForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color BreakpointForegroundColor 
        { 
            get { return m_BreakpointForegroundColor; }
            set
            {
                if (m_BreakpointForegroundColor != value)
                    m_BreakpointForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepRunningForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepRunningForegroundColor 
        { 
            get { return m_StepRunningForegroundColor; }
            set
            {
                if (m_StepRunningForegroundColor != value)
                    m_StepRunningForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepErrorForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepErrorForegroundColor 
        { 
            get { return m_StepErrorForegroundColor; }
            set
            {
                if (m_StepErrorForegroundColor != value)
                    m_StepErrorForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepBackgroundColor 
        { 
            // Most presets use White here and for the breakpoint, disabled, region and comment
            // backgrounds, so those step kinds are told apart mainly by their foreground colors.
            get { return m_StepBackgroundColor; }
            set
            {
                if (m_StepBackgroundColor != value)
                    m_StepBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepRunningBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepRunningBackgroundColor 
        { 
            get { return m_StepRunningBackgroundColor; }
            set
            {
                if (m_StepRunningBackgroundColor != value)
                    m_StepRunningBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for SelectedStepBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color SelectedStepBackgroundColor 
        { 
            get { return m_SelectedStepBackgroundColor; }
            set
            {
                if (m_SelectedStepBackgroundColor != value)
                    m_SelectedStepBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepErrorBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepErrorBackgroundColor 
        { 
            get { return m_StepErrorBackgroundColor; }
            set
            {
                if (m_StepErrorBackgroundColor != value)
                    m_StepErrorBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepBreakpointBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepBreakpointBackgroundColor 
        { 
            get { return m_StepBreakpointBackgroundColor; }
            set
            {
                if (m_StepBreakpointBackgroundColor != value)
                    m_StepBreakpointBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for BreakpointBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color BreakpointBackgroundColor 
        { 
            get { return m_BreakpointBackgroundColor; }
            set
            {
                if (m_BreakpointBackgroundColor != value)
                    m_BreakpointBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for DisabledStepBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color DisabledStepBackgroundColor 
        { 
            get { return m_DisabledStepBackgroundColor; }
            set
            {
                if (m_DisabledStepBackgroundColor != value)
                    m_DisabledStepBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for RegionBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color RegionBackgroundColor 
        { 
            get { return m_RegionBackgroundColor; }
            set
            {
                if (m_RegionBackgroundColor != value)
                    m_RegionBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for CommentBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color CommentBackgroundColor 
        { 
            get { return m_CommentBackgroundColor; }
            set
            {
                if (m_CommentBackgroundColor != value)
                    m_CommentBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for StepIndexColumnBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color StepIndexColumnBackgroundColor 
        { 
            get { return m_StepIndexColumnBackgroundColor; }
            set
            {
                if (m_StepIndexColumnBackgroundColor != value)
                    m_StepIndexColumnBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for InactiveSelectedBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color InactiveSelectedBackgroundColor 
        { 
            get { return m_InactiveSelectedBackgroundColor; }
            set
            {
                if (m_InactiveSelectedBackgroundColor != value)
                    m_InactiveSelectedBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for AncestorSelectedBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color AncestorSelectedBackgroundColor 
        { 
            get { return m_AncestorSelectedBackgroundColor; }
            set
            {
                if (m_AncestorSelectedBackgroundColor != value)
                    m_AncestorSelectedBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for BreakpointColumnBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color BreakpointColumnBackgroundColor 
        { 
            get { return m_BreakpointColumnBackgroundColor; }
            set
            {
                if (m_BreakpointColumnBackgroundColor != value)
                    m_BreakpointColumnBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for FindForegroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color FindForegroundColor 
        { 
            get { return m_FindForegroundColor; }
            set
            {
                if (m_FindForegroundColor != value)
                    m_FindForegroundColor = value;
            }
        }

        /// <summary>
        /// The color value for FindBackgroundColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color FindBackgroundColor 
        { 
            get { return m_FindBackgroundColor; }
            set
            {
                if (m_FindBackgroundColor != value)
                    m_FindBackgroundColor = value;
            }
        }

        /// <summary>
        /// The color value for BlockDelimiterColor.
        /// </summary>
        [DataMember]
        [XmlElement]
        public Color BlockDelimiterColor 
        { 
            get { return m_BlockDelimiterColor; }
            set
            {
                // Like the other color setters, this stores the value by itself. A change here
                // does not touch any paired or related color.
                if (m_BlockDelimiterColor != value)
                    m_BlockDelimiterColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get { return m_Name; }
            set
            {
                // String inequality here compares by value, so assigning equal text leaves the
                // field as it is. Null is accepted and replaces the initial empty string.
                if (m_Name != value)
                    m_Name = value;
            }
        }
        #endregion

        //##########################################################################################################
        #region Construction/Initialization/Disposal
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorSchemeConstruct"/> class.
        /// </summary>
        public ColorSchemeConstruct()
        {
            
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorSchemeConstruct"/> class.
        /// </summary>
        /// <param name="presetColorScheme">The preset scheme.</param>
        private ColorSchemeConstruct(ColorScheme presetColorScheme)
        {
            // Name is taken from the enum value's text. For example, ColorScheme.Plain gives
            // "Plain", so a preset built from that member carries its member name. A value with no
            // named member gives its number as text.
            Name = presetColorScheme.ToString();
            // Each branch assigns all 27 color properties, so no color keeps default(Color) after
            // this constructor runs. A new color property needs an assignment in every branch here
            // and a copy line in Duplicate, or it stays unset in presets and copies.
            switch (presetColorScheme) 
            {
                case ColorScheme.AutoMate_10:
                {
                    BlockDelimiterColor = Colors.SkyBlue;
                    BreakpointColumnBackgroundColor = Colors.WhiteSmoke;
                    StepIndexColumnBackgroundColor = Colors.WhiteSmoke;
                    StepBackgroundColor = Colors.White;
                    StepRunningBackgroundColor = Colors.Green;
                    // SystemColors.HighlightColor is read once while this instance is being built.
                    // The stored value is a snapshot of the operating system highlight color at
                    // that moment and does not follow later theme changes.
                    SelectedStepBackgroundColor = SystemColors.HighlightColor;
                    StepErrorBackgroundColor = Colors.Red;
                    StepBreakpointBackgroundColor = Colors.White;
                    InactiveSelectedBackgroundColor = Colors.Gainsboro;
                    AncestorSelectedBackgroundColor = Colors.WhiteSmoke;
                    FindBackgroundColor = Colors.Yellow;
                    BreakpointBackgroundColor = Colors.White;
                    DisabledStepBackgroundColor = Colors.White;
                    RegionBackgroundColor = Colors.White;
                    CommentBackgroundColor = Colors.White;
                    CommentForegroundColor = Colors.Green;
                    LabelForegroundColor = Colors.Black;
                    RegionForegroundColor = Colors.Blue;
                    BreakpointForegroundColor = Colors.Teal;
                    DisabledStepForegroundColor = Colors.Gray;
                    StepIndexForegroundColor = Colors.Gray;
                    StepForegroundColor = Colors.Black;
                    StepExpressionForegroundColor = Colors.Black;
                    SelectedStepForegroundColor = Colors.White;
                    FindForegroundColor = Colors.Black;
                    StepRunningForegroundColor = Colors.White;
                    StepErrorForegroundColor = Colors.White;
                    break;
                }
                // This branch differs from the one above in exactly three colors. The step index
                // column background is Silver instead of WhiteSmoke, the selected step background
                // is a fixed Navy instead of the system highlight color, and the step index
                // foreground is Black instead of Gray.
                case ColorScheme.AutoMate_9:
                {
                    BlockDelimiterColor = Colors.SkyBlue;
                    BreakpointColumnBackgroundColor = Colors.WhiteSmoke;
                    StepIndexColumnBackgroundColor = Colors.Silver;
                    StepBackgroundColor = Colors.White;
                    StepRunningBackgroundColor = Colors.Green;
                    SelectedStepBackgroundColor = Colors.Navy;
                    StepErrorBackgroundColor = Colors.Red;
                    StepBreakpointBackgroundColor = Colors.White;
                    InactiveSelectedBackgroundColor = Colors.Gainsboro;
                    AncestorSelectedBackgroundColor = Colors.WhiteSmoke;
                    FindBackgroundColor = Colors.Yellow;
                    BreakpointBackgroundColor = Colors.White;
                    DisabledStepBackgroundColor = Colors.White;
                    RegionBackgroundColor = Colors.White;
                    CommentBackgroundColor = Colors.White;
                    CommentForegroundColor = Colors.Green;
                    LabelForegroundColor = Colors.Black;
                    RegionForegroundColor = Colors.Blue;
                    BreakpointForegroundColor = Colors.Teal;
                    DisabledStepForegroundColor = Colors.Gray;
                    StepIndexForegroundColor = Colors.Black;
                    StepForegroundColor = Colors.Black;
                    StepExpressionForegroundColor = Colors.Black;
                    SelectedStepForegroundColor = Colors.White;
                    FindForegroundColor = Colors.Black;
                    StepRunningForegroundColor = Colors.White;
                    StepErrorForegroundColor = Colors.White;
                    break;
                }
                // This branch matches the one above in every color except CommentForegroundColor,
                // which is Red here instead of Green.
                case ColorScheme.AutoMate_6:
                {
                    BlockDelimiterColor = Colors.SkyBlue;
                    BreakpointColumnBackgroundColor = Colors.WhiteSmoke;
                    StepIndexColumnBackgroundColor = Colors.Silver;
                    StepBackgroundColor = Colors.White;
                    StepRunningBackgroundColor = Colors.Green;
                    SelectedStepBackgroundColor = Colors.Navy;
                    StepErrorBackgroundColor = Colors.Red;
                    StepBreakpointBackgroundColor = Colors.White;
                    InactiveSelectedBackgroundColor = Colors.Gainsboro;
                    AncestorSelectedBackgroundColor = Colors.WhiteSmoke;
                    FindBackgroundColor = Colors.Yellow;
                    BreakpointBackgroundColor = Colors.White;
                    DisabledStepBackgroundColor = Colors.White;
                    RegionBackgroundColor = Colors.White;
                    CommentBackgroundColor = Colors.White;
                    CommentForegroundColor = Colors.Red;
                    LabelForegroundColor = Colors.Black;
                    RegionForegroundColor = Colors.Blue;
                    BreakpointForegroundColor = Colors.Teal;
                    DisabledStepForegroundColor = Colors.Gray;
                    StepIndexForegroundColor = Colors.Black;
                    StepForegroundColor = Colors.Black;
                    StepExpressionForegroundColor = Colors.Black;
                    SelectedStepForegroundColor = Colors.White;
                    FindForegroundColor = Colors.Black;
                    StepRunningForegroundColor = Colors.White;
                    StepErrorForegroundColor = Colors.White;
                    break;
                }
                // Compared with the branch above, this one uses Purple for running steps and Teal
                // for selected steps. The selected step foreground is Black instead of White, so
                // selected text stays dark on the Teal background.
                case ColorScheme.AutoMate_5:
                {
                    BlockDelimiterColor = Colors.SkyBlue;
                    BreakpointColumnBackgroundColor = Colors.WhiteSmoke;
                    StepIndexColumnBackgroundColor = Colors.Silver;
                    StepBackgroundColor = Colors.White;
                    StepRunningBackgroundColor = Colors.Purple;
                    SelectedStepBackgroundColor = Colors.Teal;
                    StepErrorBackgroundColor = Colors.Red;
                    StepBreakpointBackgroundColor = Colors.White;
                    InactiveSelectedBackgroundColor = Colors.Gainsboro;
                    AncestorSelectedBackgroundColor = Colors.WhiteSmoke;
                    FindBackgroundColor = Colors.Yellow;
                    BreakpointBackgroundColor = Colors.White;
                    DisabledStepBackgroundColor = Colors.White;
                    RegionBackgroundColor = Colors.White;
                    CommentBackgroundColor = Colors.White;
                    CommentForegroundColor = Colors.Red;
                    LabelForegroundColor = Colors.Black;
                    RegionForegroundColor = Colors.Blue;
                    BreakpointForegroundColor = Colors.Teal;
                    DisabledStepForegroundColor = Colors.Gray;
                    StepIndexForegroundColor = Colors.Black;
                    StepForegroundColor = Colors.Black;
                    SelectedStepForegroundColor = Colors.Black;
                    StepExpressionForegroundColor = Colors.Black;
                    FindForegroundColor = Colors.Black;
                    StepRunningForegroundColor = Colors.White;
                    StepErrorForegroundColor = Colors.White;
                    break;
                }
                // In this branch the step index column, running step and selected step backgrounds
                // are all Teal with White text. A selected row and a running row therefore get the
                // same colors. Comments are Blue, and breakpoint text is Red instead of Teal.
                case ColorScheme.Plain:
                {
                    BlockDelimiterColor = Colors.SkyBlue;
                    BreakpointColumnBackgroundColor = Colors.WhiteSmoke;
                    StepIndexColumnBackgroundColor = Colors.Teal;
                    StepBackgroundColor = Colors.White;
                    StepRunningBackgroundColor = Colors.Teal;
                    SelectedStepBackgroundColor = Colors.Teal;
                    StepErrorBackgroundColor = Colors.Red;
                    StepBreakpointBackgroundColor = Colors.White;
                    InactiveSelectedBackgroundColor = Colors.Gainsboro;
                    AncestorSelectedBackgroundColor = Colors.WhiteSmoke;
                    FindBackgroundColor = Colors.Yellow;
                    BreakpointBackgroundColor = Colors.White;
                    DisabledStepBackgroundColor = Colors.White;
                    RegionBackgroundColor = Colors.White;
                    CommentBackgroundColor = Colors.White;
                    CommentForegroundColor = Colors.Blue;
                    LabelForegroundColor = Colors.Black;
                    RegionForegroundColor = Colors.Blue;
                    BreakpointForegroundColor = Colors.Red;
                    DisabledStepForegroundColor = Colors.Gray;
                    StepIndexForegroundColor = Colors.Black;
                    StepForegroundColor = Colors.Black;
                    StepExpressionForegroundColor = Colors.Black;
                    SelectedStepForegroundColor = Colors.White;
                    FindForegroundColor = Colors.Black;
                    StepRunningForegroundColor = Colors.White;
                    StepErrorForegroundColor = Colors.White;
                    break;
                }
                // This branch is reached for ColorScheme.Default and for any value not matched
                // above, including an undefined numeric value that Enum.TryParse accepted. It is
                // the only branch that builds colors from explicit ARGB components instead of
                // named Colors entries.
                default:
                {
                    BlockDelimiterColor = Colors.SkyBlue;
                    BreakpointColumnBackgroundColor = Colors.WhiteSmoke;
                    StepIndexColumnBackgroundColor = Colors.White;
                    StepBackgroundColor = Colors.White;
                    StepRunningBackgroundColor = Color.FromArgb(255, 33, 159, 70);
                    SelectedStepBackgroundColor = Color.FromArgb(255, 0, 100, 173);
                    StepErrorBackgroundColor = Color.FromArgb(255, 188, 29, 42);
                    StepBreakpointBackgroundColor = Colors.White;
                    InactiveSelectedBackgroundColor = Colors.Gainsboro;
                    AncestorSelectedBackgroundColor = Colors.WhiteSmoke;
                    FindBackgroundColor = Colors.Yellow;
                    BreakpointBackgroundColor = Colors.White;
                    DisabledStepBackgroundColor = Colors.White;
                    RegionBackgroundColor = Colors.White;
                    CommentBackgroundColor = Colors.White;
                    CommentForegroundColor = Colors.Green;
                    LabelForegroundColor = Colors.Black;
                    RegionForegroundColor = Colors.Blue;
                    BreakpointForegroundColor = Colors.Teal;
                    DisabledStepForegroundColor = Colors.DarkGray;
                    // This uses the same ARGB components as SelectedStepBackgroundColor in this
                    // branch, so step numbers and the selection background share one color.
                    StepIndexForegroundColor = Color.FromArgb(255, 0, 100, 173);
                    StepForegroundColor = Colors.Black;
                    // Only this branch gives expressions a color that differs from the plain step
                    // text. Every other preset sets both to Black.
                    StepExpressionForegroundColor = Colors.Orange;
                    SelectedStepForegroundColor = Colors.White;
                    FindForegroundColor = Colors.Black;
                    StepRunningForegroundColor = Colors.White;
                    StepErrorForegroundColor = Colors.White;
                    break;
                }
            }
        }

        #endregion
        
        //##########################################################################################################
        #region Methods
        /// <summary>
        /// Gets the color scheme.
        /// </summary>
        /// <param name="colorSchemeName">The color scheme name.</param>
        /// <returns></returns>
        public static ColorSchemeConstruct GetColorScheme(string colorSchemeName)
        {
            // Enum.TryParse always writes its out argument. When parsing fails, it sets the
            // argument to the enum's zero value and does not keep this initial value. An
            // unparsable name, including null, therefore leads to whichever ColorScheme member has
            // the value zero.
            ColorScheme colorSchemeEnum = ColorScheme.Default;
            // The returned success flag is ignored, so a bad name never throws. This overload
            // matches names case-sensitively after trimming white space: "Plain" selects the Plain
            // branch, while "plain" fails. It also accepts numeric text, so "3" becomes
            // (ColorScheme)3 even if no member has that value.
            Enum.TryParse(colorSchemeName, out colorSchemeEnum);

            // A new instance is built on every call, so callers can change the returned scheme
            // without affecting other schemes from the same preset.
            return new ColorSchemeConstruct(colorSchemeEnum);
        }

        /// <summary>
        /// Gets the preset color schemes.
        /// </summary>
        /// <value>
        /// The preset color schemes.
        /// </value>
        public static List<string> PresetColorSchemes
        {
            // Enum.GetNames returns the member names ordered by their underlying values, and a new
            // list is created on each read, so a caller can change it freely. Each name is an
            // exact match for GetColorScheme and selects that member.
            get { return Enum.GetNames(typeof(ColorScheme)).ToList(); }
        }

        /// <summary>
        /// Duplicates this instance with the specified name.
        /// </summary>
        /// <param name="newName">The name of the new object.</param>
        /// <returns></returns>
        public ColorSchemeConstruct Duplicate(string newName)
        {
            // The parameterless constructor gives the copy default(Color) everywhere, so every
            // color must be assigned below. Name comes only from newName, which may be null or may
            // equal this scheme's name, because nothing here checks it.
            var newColorScheme = new ColorSchemeConstruct { Name = newName };
            // Color is a value type, so each assignment copies the value. Later changes to either
            // scheme do not show up in the other.
            newColorScheme.StepForegroundColor = StepForegroundColor;
            newColorScheme.StepExpressionForegroundColor = StepExpressionForegroundColor;
            newColorScheme.SelectedStepForegroundColor = SelectedStepForegroundColor;
            newColorScheme.DisabledStepForegroundColor = DisabledStepForegroundColor;
            newColorScheme.LabelForegroundColor = LabelForegroundColor;
            newColorScheme.CommentForegroundColor = CommentForegroundColor;
            newColorScheme.RegionForegroundColor = RegionForegroundColor;
            newColorScheme.BreakpointForegroundColor = BreakpointForegroundColor;

            newColorScheme.StepBackgroundColor = StepBackgroundColor;
            newColorScheme.StepRunningBackgroundColor = StepRunningBackgroundColor;
            newColorScheme.SelectedStepBackgroundColor = SelectedStepBackgroundColor;
            // This foreground color sits among the background copies. The order makes no
            // difference because each assignment is independent, but it is easy to miss when
            // checking that all 27 colors are copied.
            newColorScheme.StepIndexForegroundColor = StepIndexForegroundColor;
            newColorScheme.StepErrorBackgroundColor = StepErrorBackgroundColor;
            newColorScheme.StepBreakpointBackgroundColor = StepBreakpointBackgroundColor;
            newColorScheme.InactiveSelectedBackgroundColor = InactiveSelectedBackgroundColor;
            newColorScheme.AncestorSelectedBackgroundColor = AncestorSelectedBackgroundColor;
            newColorScheme.BreakpointColumnBackgroundColor = BreakpointColumnBackgroundColor;
            newColorScheme.StepIndexColumnBackgroundColor = StepIndexColumnBackgroundColor;
            newColorScheme.FindForegroundColor = FindForegroundColor;
            newColorScheme.FindBackgroundColor = FindBackgroundColor;
            newColorScheme.BlockDelimiterColor = BlockDelimiterColor;
            newColorScheme.BreakpointBackgroundColor = BreakpointBackgroundColor;
            newColorScheme.DisabledStepBackgroundColor = DisabledStepBackgroundColor;
            newColorScheme.RegionBackgroundColor = RegionBackgroundColor;
            newColorScheme.CommentBackgroundColor = CommentBackgroundColor;
            newColorScheme.StepRunningForegroundColor = StepRunningForegroundColor;
            newColorScheme.StepErrorForegroundColor = StepErrorForegroundColor;
            
            // The result holds the same 27 colors as this instance and a new Name. The original is
            // left unchanged.
            return newColorScheme;
        }
        #endregion
    }
}
