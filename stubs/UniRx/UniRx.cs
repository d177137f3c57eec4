// Stand-in for UniRx: src imports the namespace and uses nothing from it.
namespace UniRx
{
    internal static class NamespacePlaceholder { }
}
