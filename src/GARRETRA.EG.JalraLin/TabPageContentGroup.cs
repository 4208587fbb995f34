/*
 * Groups the content panels shown under one tab and tracks the active one and the tab label. The
 * constructor seeds the list with the first panel and makes it active.
 */
using System;
using System.Collections.Generic;

namespace GARRETRA.EG.JalraLin
{
    /// <summary>
    /// Summary description for TabPageContentGroup.
    /// </summary>
    internal class TabPageContentGroup
    {
        internal TabPageContentGroup(ContentViewPanel panel, string label)
        {
            m_Label = label;
            m_ActivePanel = panel;
            m_AllItems = new List<ContentViewPanel>();
            m_AllItems.Add(m_ActivePanel);
        }

        private List<ContentViewPanel> m_AllItems;

        internal List<ContentViewPanel> Items
        {
            get { return m_AllItems; }
        }

        private ContentViewPanel m_ActivePanel;

        internal ContentViewPanel ActivePanel
        {
            get { return m_ActivePanel; }
            set { m_ActivePanel = value; }
        }

        private string m_Label;

        internal string Label
        {
            get {
                // Two or more panels add a count: base label Data with three items gives "Data
                // (3)". One item, or an empty list, returns the base label.
                if (m_AllItems.Count < 2)
                    return m_Label;
                else
                    return string.Format("{0} ({1})", m_Label, m_AllItems.Count); 
            }
        }
    }
}
