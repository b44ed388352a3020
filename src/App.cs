/*
 * Keeps one settings object in a static field that the whole program can reach.
 */
using System.Windows.Forms ;

namespace DewHeaterManager
  {
  class App
    {
    #region -------- Fields--------
    /// <summary>
    /// Created before the first use of App; assigning a new object changes it for all callers.
    /// </summary>
    public    static DewHeaterSettings         Settings = new DewHeaterSettings() ;

    #endregion
    }
  }
