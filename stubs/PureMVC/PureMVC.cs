// Stand-in for PureMVC: src imports PureMVC.Interfaces and uses nothing from it.
namespace PureMVC.Interfaces
{
    internal static class NamespacePlaceholder { }
}
