/*
 * Renders an editable entry and keeps the element's EditState in step with native focus. Gaining
 * focus opens the keyboard and sets Editing; losing it closes the keyboard and sets NotEditing.
 * Setting Editing from code requests focus. Keyboard kind, password mode and return type are
 * turned into the Android input type and IME action. The editor action copies the text back and
 * ends the edit.
 */
using System;
using System.ComponentModel;
using Android.Graphics;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Android.Views;
using AResource = Android.Resource;
using Orientation = Android.Widget.Orientation;
using Rect = Android.Graphics.Rect;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.Controls.Editors.EditEntry), typeof(CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor.EditEntryRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor
{
	using CyneZo.Framework.Mobile.UI.Controls.Editors;
	
	public class EditEntryRenderer : EntryRenderer
	{
		private CyneZo.Framework.Mobile.UI.Controls.Editors.EditEntry editor;

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			// On detach the handlers come off, and the native control is disposed later on the
			// main thread.
			if (e.NewElement == null)
			{
				if (Control != null)
				{
					Control.EditorAction -= OnEditorAction;
					Control.FocusChange -= ControlFocusChanged;
					Device.BeginInvokeOnMainThread(() => Control.Dispose());
				}
			}

			if (e.NewElement != null)
			{
				// The cached editor gates this block, so setup and handler attachment happen only
				// for the first element this renderer receives.
				if (Control != null && editor == null)
				{
					editor = (EditEntry)e.NewElement;

                    Init();

					Control.EditorAction += OnEditorAction;

					Control.Focusable = true;
					Control.FocusChange += ControlFocusChanged;
					Focusable = true;
				}
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName.Equals("Placeholder"))
			{
				Control.Hint = editor.Placeholder;
			}else if (e.PropertyName.Equals("IsEnabled"))
			{
				Control.Enabled = editor.IsEnabled;
			}
			else if (e.PropertyName.Equals("Text"))
			{
				// Text is written only when it differs, so text the control already shows is not
				// rewritten and its cursor is not reset.
				if (!Control.Text.Equals(editor.Text))
				{
					Control.Text = editor.Text;
				}
            }else if (e.PropertyName.Equals("IsPassword"))
			{
				SetKeyboard();
			}
			else if (e.PropertyName.Equals("EditState"))
			{
				// Only Editing is acted on here; the focus handler then opens the keyboard and
				// sets the state again.
				if (editor.EditState == EditState.Editing)
				{
					Control.RequestFocus();
				}
			}
            else if (e.PropertyName.Equals("TextColor"))
            {
                Control.SetTextColor(editor.TextColor.ToAndroid());
            }
            else if (e.PropertyName.Equals(EditEntry.UseNativeBorderProperty.PropertyName))
            {
                if (!editor.UseNativeBorder) Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else if(e.PropertyName.Equals(Entry.PlaceholderColorProperty.PropertyName))
			{
				Control.SetHintTextColor(editor.PlaceholderColor.ToAndroid());
			}
		}

		/// <summary>
		/// The hint is hidden while the renderer view is focused and restored from the element's
		/// placeholder when focus leaves.
		/// </summary>
		protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			Control.Hint = gainFocus ? string.Empty : editor.Placeholder;
			base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);

			if (gainFocus)
			{
				EditorRendererHelper.OpenKeyboard(this);
			}
			else
			{
				EditorRendererHelper.Closekeyboard(Control);
			}
		}

		/// <summary>
		/// Native focus drives EditState, so focus changes made by the user reach the shared
		/// element.
		/// </summary>
		private void ControlFocusChanged(object sender, Android.Views.View.FocusChangeEventArgs e)
		{
			
			if (e.HasFocus)
			{
				EditorRendererHelper.OpenKeyboard(this);
				Control.Selected = true;
				editor.EditState = EditState.Editing;
			}
            else
            {
                EditorRendererHelper.Closekeyboard(Control);
                editor.EditState = EditState.NotEditing;
            }
		}

		private void Init()
		{
			EditorRendererHelper.InitEdit(Control, editor.TextColor, useAndroidBorder: editor.UseNativeBorder);
			Control.Gravity = GravityFlags.Fill;
			Control.Hint = editor.Placeholder;
			Control.Text = editor.Text;
			Control.SetHintTextColor(editor.PlaceholderColor.ToAndroid());

			SetKeyboard();

			// Unlisted return types, such as Default, get Go.
			switch (editor.ReturnType)
			{
				case ReturnType.Done:
					Control.ImeOptions = ImeAction.Done;
					break;
				case ReturnType.Go:
					Control.ImeOptions = ImeAction.Go;
					break;
				case ReturnType.Next:
					Control.ImeOptions = ImeAction.Next;
					break;
				case ReturnType.Search:
					Control.ImeOptions = ImeAction.Search;
					break;
				case ReturnType.Send:
					Control.ImeOptions = ImeAction.Send;
					break;
				default:
					Control.ImeOptions = ImeAction.Go;
					break;
			}
		}

		/// <summary>
		/// The text is copied before EndEdit, so anything reacting to the end of editing sees the
		/// final value.
		/// </summary>
		void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			editor.Text = Control.Text;

			EditorRendererHelper.Closekeyboard(Control);
			editor.EndEdit();
		}

		/// <summary>
		/// Keyboards not listed here keep the previous InputType. Password mode replaces whatever
		/// was set with plain-text password, dropping a numeric or phone class.
		/// </summary>
		private void SetKeyboard()
		{
			if (editor.Keyboard == null)
			{
				Control.InputType = Android.Text.InputTypes.ClassText;
			}
			else if (editor.Keyboard == Keyboard.Numeric)
			{
				Control.InputType = Android.Text.InputTypes.ClassNumber;
			}
			else if (editor.Keyboard == Keyboard.Telephone)
			{
				Control.InputType = Android.Text.InputTypes.ClassPhone;

			}
			else if (editor.Keyboard == Keyboard.Email)
			{
				Control.InputType = Android.Text.InputTypes.ClassText |
									Android.Text.InputTypes.TextVariationEmailAddress;
			}
			else if (editor.Keyboard == Keyboard.Url)
			{
				Control.InputType = Android.Text.InputTypes.ClassText |
									Android.Text.InputTypes.TextVariationUri;
			}

			if (editor.IsPassword)
			{
				Control.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
            }
        }

		
	}
}
