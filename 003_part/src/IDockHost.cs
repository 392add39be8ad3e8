/*
 * Declares one operation that docks an IPointProbe element, with a boolean flag passed alongside.
 */
using System.Windows.Forms;


internal interface IDockHost {
	void Dock(IPointProbe probe, bool dock);
}//IDockHost
