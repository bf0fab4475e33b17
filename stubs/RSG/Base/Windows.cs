// Stand-in for the maker's RSG.Base.Windows exception dialog: no window is shown; the exception
// and whom to contact are written to standard error.
using System;

namespace RSG.Base.Windows
{
    /// <summary>
    /// Reports an unhandled exception with the author and e-mail address to contact.
    /// </summary>
    public class ExceptionStackTraceDlg
    {
        #region Member Data
        private readonly Exception m_Exception;
        private readonly String m_Author;
        private readonly String m_Email;
        #endregion // Member Data

        #region Constructor(s)
        public ExceptionStackTraceDlg(Exception ex, String author, String email)
        {
            this.m_Exception = ex;
            this.m_Author = author;
            this.m_Email = email;
        }
        #endregion // Constructor(s)

        #region Public Methods
        public void ShowDialog()
        {
            Console.Error.WriteLine(this.m_Exception);
            Console.Error.WriteLine("Please contact {0} <{1}>.", this.m_Author, this.m_Email);
        }
        #endregion // Public Methods
    }
} // RSG.Base.Windows
