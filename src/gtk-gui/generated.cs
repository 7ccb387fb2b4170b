// Support code of the GUI designer, for the widgets it builds.
namespace Stetic
{
	internal class Gui
	{
		internal static void Initialize(Gtk.Widget widget)
		{
		}
	}

	internal class BinContainer
	{
		// A Gtk# subclass of Gtk.Bin does not size its child by itself: the bin asks for its child's size
		// and hands the child its own allocation.
		internal static void Attach(Gtk.Bin bin)
		{
			bin.SizeRequested += delegate(object o, Gtk.SizeRequestedArgs args) {
				if(bin.Child != null) args.Requisition = bin.Child.SizeRequest();
			};
			bin.SizeAllocated += delegate(object o, Gtk.SizeAllocatedArgs args) {
				if(bin.Child != null) bin.Child.SizeAllocate(args.Allocation);
			};
		}
	}
}
