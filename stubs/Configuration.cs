// Stand-in for the host platform (Meldevia365): the module contract the host loads.
namespace Meldevia365.BLL.Configuration
{
    public interface IMeldeviaModule
    {
        void ApplicationStart();
        void ApplicationReady();
    }
}
