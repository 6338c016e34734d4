// Stand-in for the host's settings marker.
namespace Nop.Core.Configuration;

public interface ISettings { }
