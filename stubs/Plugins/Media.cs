// Stands in for Xam.Plugin.Media: zenneTo imports its namespaces and calls nothing from them yet.
namespace Plugin.Media { public static class CrossMedia { } }
namespace Plugin.Media.Abstractions { public class StoreVideoOptions { } }
