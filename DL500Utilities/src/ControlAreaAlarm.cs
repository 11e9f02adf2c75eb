using System;
using System.Windows.Forms;

namespace DL500.Utilities
{
    /// <summary>
    /// One alarm, fault, active state or walk-test entry listed by a command and control object.
    /// </summary>
    public class ControlAreaAlarm
    {
        public ControlAreaAlarm(short eventId, ClassID classId, int index, string text)
        {
            EventId = eventId;
            ClassId = classId;
            Index = index;
            Text = text;
        }

        /// <summary>
        /// Id the panel gives the entry; InhibitFault, ConfirmAlarm and the like take it back.
        /// </summary>
        public short EventId { get; private set; }

        /// <summary>
        /// Class of the object the entry belongs to (zone, area, RAS, ...).
        /// </summary>
        public ClassID ClassId { get; private set; }

        /// <summary>
        /// Index of the object within its class.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Text the panel sends with the entry; may be empty.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// The item carries the alarm in Tag; its image is the position of the class in imageOrder
        /// (-1, no image, when the class is not listed).
        /// </summary>
        public ListViewItem AsListViewItem(ClassID[] imageOrder)
        {
            return new ListViewItem(ToString(), Array.IndexOf(imageOrder, ClassId)) { Tag = this };
        }

        public override string ToString()
        {
            var name = string.Format("{0} {1}", ClassId, Index);
            return string.IsNullOrEmpty(Text) ? name : string.Format("{0}: {1}", name, Text);
        }
    }
}
