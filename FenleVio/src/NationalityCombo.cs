/*
 * A drop-down of nationalities that draws its own item text and turns the selected nationality
 * into a login address. Choosing an item stores it in the application options at once. getUrl
 * reads the current selection, so it needs an item to be selected first. Each item is a
 * NationalityEnum value, not a string, so both the casts and the drawing depend on that.
 */
using System.Drawing;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Options;

namespace FenleVio
{
    public class NationalityCombo : ComboBox
    {
        public NationalityCombo()
        {
            // OwnerDrawFixed makes the control call OnDrawItem for every item, so all item text
            // comes from that override.
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.Items.Add(ApplicationOptions.NationalityEnum.International);
            this.Items.Add(ApplicationOptions.NationalityEnum.Romanian);
            this.Items.Add(ApplicationOptions.NationalityEnum.Sweden);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            StringFormat format = new StringFormat(StringFormatFlags.NoClip);
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Near;
            e.DrawBackground();
            using (Brush brush = new SolidBrush((e.State & DrawItemState.Focus) == DrawItemState.Focus ? Color.White : Color.Black))
            {
                // The enum name has underscores turned into spaces before translation under the
                // "Login Form" context. A focused item is drawn in white, and others in black.
                e.Graphics.DrawString(TranslationManager.Translate("Login Form", this.Items[e.Index].ToString().Replace('_',' ')), Font, brush, e.Bounds, format);
            }
            format.Dispose();

            base.OnDrawItem(e);
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            // The cast holds because only NationalityEnum values are ever added to Items.
            ApplicationOptionsManager.ApplicationOptions.Nationality.Value = (ApplicationOptions.NationalityEnum)SelectedItem;

            base.OnSelectedIndexChanged(e);
        }

        public string getUrl(string appKey)
        {
            // Romanian and Sweden each get their own regional identity host. International, and
            // any other value, falls to the default host.
            switch ((ApplicationOptions.NationalityEnum)SelectedItem)
            {
                case ApplicationOptions.NationalityEnum.Romanian:
                    return ("https://identitysso.betfair.ro/view/login?product=" + appKey + "&url=https://www.betfair.com/");

                case ApplicationOptions.NationalityEnum.Sweden:
                    return ("https://identitysso.betfair.se/view/login?product=" + appKey + "&url=https://www.betfair.se/");

                default:
                    // The app key is appended to the query as it is, with no encoding.
                    return ("https://identitysso.betfair.com/view/login?product=" + appKey + "&url=https://www.betfair.com/");
            }
        }
    }
}
