using System;
using System.Windows.Forms;

namespace DewHeaterManager {
    static class Program {
        [STAThread]
        static void Main() {
            Application.Run(new DewHeaterManagerMainForm());
        }
    }
}
