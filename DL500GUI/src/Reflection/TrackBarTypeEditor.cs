/*
 * Property-grid editor that opens a slider form in the grid's drop-down area and draws a small
 * bitmap beside the value, chosen by whether the value equals the configured minimum, the maximum,
 * or neither. When the property spec names a converter type, that type is loaded by name and used
 * as a StringConverter to turn the min and max strings into ints. Otherwise the bounds are
 * converted directly with Convert.ToInt32. EditValue hosts a TrackBarEditor inside the grid's
 * editor service and returns the form's result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace DL500GUI.Reflection
{
    internal class TrackBarTypeEditor : UITypeEditor {

        /// <summary>
        /// DropDown makes the grid show an arrow button, and clicking it calls EditValue, which
        /// embeds the slider in the drop-down area.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Returning true makes the grid call PaintValue for this property's value box; the cast
        /// throws InvalidCastException if the descriptor is not a PropBag.PropertySpecDescriptor.
        /// </summary>
        public override bool GetPaintValueSupported(ITypeDescriptorContext context) {
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e) {
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)e.Context.PropertyDescriptor;
            Bitmap b;
            int min;
            int max;

            // The converter type is resolved from its name with Type.GetType and created with its
            // parameterless constructor; it is used through the StringConverter base class.
            if (p.pSpec.DevTypeConverter != null) {
                // Recupero la classe corrispondente alla stringa contenuta in p.PropertySpec.DevTypeConverter
                Type myType = System.Type.GetType(p.pSpec.DevTypeConverter);


                // Creo un'instanza di quella classe
                StringConverter conv = Activator.CreateInstance(myType) as StringConverter;
                // Ð necessario in quanto è una classe derivata da StringConverter
                min = (int)conv.ConvertFrom(p.pSpec.MinValue);
                // ConvertFrom returns object, so the cast to int throws InvalidCastException
                // unless the converter produces a boxed Int32.
                max = (int)conv.ConvertFrom(p.pSpec.MaxValue);

                // An empty or DBNull value gets the same image as a value strictly between the
                // bounds.
                if (e.Value == DBNull.Value || e.Value.ToString() == string.Empty) {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.clock.bmp");
                }
                else if (Convert.ToInt32(e.Value) == min) {
                    // Bitmap(Type, string) loads an embedded resource whose name combines the
                    // namespace of SystemExplorer with the given string.
                    b = new Bitmap(typeof(SystemExplorer), "Resources.clock2.bmp");
                }
                else if (Convert.ToInt32(e.Value) == max) {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.clock3.bmp");
                }
                else {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.clock.bmp");
                }
            }
            else {
                min = Convert.ToInt32(p.pSpec.MinValue);
                max = Convert.ToInt32(p.pSpec.MaxValue);

                // An empty-string value returns before any image is chosen, so nothing is drawn;
                // this is tested before DBNull.
                if (e.Value.Equals("")) {
                    return;
                }

                if (e.Value == DBNull.Value) {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.neutral.bmp");
                }
                else if (Convert.ToInt32(e.Value) == min) {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.min.bmp");
                }
                else if (Convert.ToInt32(e.Value) == max) {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.max.bmp");
                }
                else {
                    b = new Bitmap(typeof(SystemExplorer), "Resources.neutral.bmp");
                }
            }


            // The chosen bitmap is stretched to the rectangle the grid supplies for the value
            // preview.
            Rectangle bounds = e.Bounds;
            b.MakeTransparent();
            e.Graphics.DrawImage(b, bounds);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            // Recupero il servizio
            IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            PropBag pb = (PropBag)context.Instance;
            PropBag.PropertySpecDescriptor p = (PropBag.PropertySpecDescriptor)context.PropertyDescriptor;
            object obj = null;
            Type myType;

            // Without the drop-down service there is nowhere to host the form, so the value comes
            // back unchanged.
            if (service != null) {
                // If the named type does not derive from StringConverter, the `as` cast below
                // passes null to the form.
                if (p.pSpec.DevTypeConverter != null) {
                    // Recupero la classe corrispondente alla stringa contenuta in p.PropertySpec.DevTypeConverter
                    myType = System.Type.GetType(p.pSpec.DevTypeConverter);


                    // Creo un'instanza di quella classe
                    obj = Activator.CreateInstance(myType);
                    // Ð necessario in quanto è una classe derivata da StringConverter
                }


                TrackBarEditor uiCtrl = new TrackBarEditor(value, p.pSpec.MinValue, p.pSpec.MaxValue, p.pSpec.DefaultValue, obj as StringConverter, service);

                // A Form must stop being top-level before it can be hosted as a child control;
                // DropDownControl places it inside the grid's drop-down.
                uiCtrl.TopLevel = false;
                uiCtrl.MaximizeBox = false;
                uiCtrl.MinimizeBox = false;
                uiCtrl.ControlBox = false;
                uiCtrl.ShowInTaskbar = false;
                uiCtrl.FormBorderStyle = FormBorderStyle.None;
                // DropDownControl blocks until the drop-down closes, so GetResult is read only
                // after the user has finished.
                service.DropDownControl(uiCtrl);
                value = uiCtrl.GetResult;
                // A null result becomes an empty string, which the non-converter branch of
                // PaintValue draws as no image.
                if (value == null) {
                    return "";
                }
                return value;
            }
            return value;
        }
    }
}
