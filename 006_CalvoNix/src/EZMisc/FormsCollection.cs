using System.Collections.Generic;
using System.Windows.Forms;

namespace EZMisc
{
    /// <summary>The program's open forms, found by name.</summary>
    public class FormsCollection
    {
        private readonly List<Form> _lstForms = new List<Form>();

        public void Add(Form frm)
        {
            if (!_lstForms.Contains(frm)) _lstForms.Add(frm);
        }
        public void Remove(Form frm)
        {
            _lstForms.Remove(frm);
        }
        /// <summary>The open form with this name, or null.</summary>
        public Form IsFormOpen(string sName)
        {
            _lstForms.RemoveAll(f => f.IsDisposed);
            return _lstForms.Find(f => f.Name == sName);
        }
    }
}
