// Stand-in for the IxmevoShared library: the scripts import the namespace and call nothing in it.
namespace IxmevoShared { internal static class Placeholder { } }
