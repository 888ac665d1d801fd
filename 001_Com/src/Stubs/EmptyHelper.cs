/*
 * Defines an internal class whose static method and public constructor both have empty bodies.
 */
using System.Windows.Forms;

namespace Stubs {
    internal class EmptyHelper {
        internal static void DoNothing() {
        }

        public EmptyHelper() {
        }
    }
}
