/*
 * Entry, Picker and DatePicker subclasses that add bindable EditState and UseNativeBorder
 * properties for their platform renderers, plus extra styling settings for the picker. Code and
 * renderers communicate through EditState: BeginEdit and EndEdit only write that property, and a
 * renderer reacts to the change.
 */
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.UI.Controls.Editors
{
    public enum EditState
    {
        Begin,
        Editing,
        NotEditing
    }

    /// <summary>
    /// Factories that build the shared properties for a given owner type, so each control registers
    /// its own EditState and UseNativeBorder under the same names.
    /// </summary>
    static class EditorProperties
    {
        internal static BindableProperty EditState<T>()
        {
            // The default is NotEditing, so a new control starts outside an edit without anything
            // being set.
            return BindableProperty.Create("EditState", typeof(EditState), typeof(T), Editors.EditState.NotEditing);
        }

        internal static BindableProperty UseNativeBorder<T>()
        {
            return BindableProperty.Create("UseNativeBorder", typeof(bool), typeof(T), false);
        }
    }

    /// <summary>
    /// An entry whose renderer reports when editing begins and ends.
    /// </summary>
    public class EditEntry : Entry
    {
        public static readonly BindableProperty EditStateProperty = EditorProperties.EditState<EditEntry>();
        public static readonly BindableProperty UseNativeBorderProperty = EditorProperties.UseNativeBorder<EditEntry>();

        /// <summary>
        /// A typed wrapper over the bindable value, so bindings and code see the same state.
        /// </summary>
        public EditState EditState
        {
            get { return (EditState)GetValue(EditStateProperty); }
            set { SetValue(EditStateProperty, value); }
        }

        public bool UseNativeBorder
        {
            get { return (bool)GetValue(UseNativeBorderProperty); }
            set { SetValue(UseNativeBorderProperty, value); }
        }

        public void EndEdit()
        {
            // Setting NotEditing when the state is already NotEditing raises no property change,
            // so repeated calls do nothing.
            EditState = EditState.NotEditing;
        }
    }

    /// <summary>
    /// A picker whose renderer opens its dialog when EditState becomes Begin; the dialog marks the
    /// edit as running (Editing) and ends it (NotEditing).
    /// </summary>
    public class EditPicker : Picker
    {
        public static readonly BindableProperty EditStateProperty = EditorProperties.EditState<EditPicker>();
        public static readonly BindableProperty UseNativeBorderProperty = EditorProperties.UseNativeBorder<EditPicker>();
        /// <summary>
        /// Unlike the settings below, the placeholder colour is bindable, and it defaults to gray.
        /// </summary>
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(EditPicker), Color.Gray);

        public EditState EditState
        {
            get { return (EditState)GetValue(EditStateProperty); }
            set { SetValue(EditStateProperty, value); }
        }

        public bool UseNativeBorder
        {
            get { return (bool)GetValue(UseNativeBorderProperty); }
            set { SetValue(UseNativeBorderProperty, value); }
        }

        public Color PlaceholderColor
        {
            get { return (Color)GetValue(PlaceholderColorProperty); }
            set { SetValue(PlaceholderColorProperty, value); }
        }

        /// <summary>
        /// These are plain properties, not bindable ones. They cannot be bound or set from a Style,
        /// and changing them raises no notification, so a renderer sees only the values present
        /// when it reads them.
        /// </summary>
        public string ConfirmButtonText { get; set; } = "OK";
        public double BackgroundColorOpacity_Android { get; set; } = 1;
        public bool UsePopupTextColorForPickerSelector_Android { get; set; }
        public Color PopupTextColor_Android { get; set; } = Color.Black;
        public Color PickerButtonBackground_Android { get; set; } = Color.White;
        public Color PickerButtonTextColor_Android { get; set; } = Color.Black;
        public Color PopupBackground_Android { get; set; } = Color.White;

        public void BeginEdit()
        {
            EditState = EditState.Editing;
        }

        public void EndEdit()
        {
            EditState = EditState.NotEditing;
        }
    }

    /// <summary>
    /// A date picker whose renderer opens its dialog when EditState becomes Editing; the dialog
    /// marks the edit as begun (Begin) and ends it (NotEditing).
    /// </summary>
    public class EditDatePicker : DatePicker
    {
        public static readonly BindableProperty EditStateProperty = EditorProperties.EditState<EditDatePicker>();
        public static readonly BindableProperty UseNativeBorderProperty = EditorProperties.UseNativeBorder<EditDatePicker>();

        public EditState EditState
        {
            get { return (EditState)GetValue(EditStateProperty); }
            set { SetValue(EditStateProperty, value); }
        }

        public bool UseNativeBorder
        {
            get { return (bool)GetValue(UseNativeBorderProperty); }
            set { SetValue(UseNativeBorderProperty, value); }
        }

        /// <summary>
        /// A plain, non-bindable property, as on EditPicker.
        /// </summary>
        public string ConfirmButtonText { get; set; } = "OK";

        public void BeginEdit()
        {
            // EditDatePicker starts an edit with Begin, whereas EditPicker's BeginEdit writes
            // Editing. Code that drives both controls must call each control's own method instead
            // of setting one value for both.
            EditState = EditState.Begin;
        }

        public void EndEdit()
        {
            EditState = EditState.NotEditing;
        }
    }
}
