/*
 * Placeholder view model whose constructor sets nothing up.
 */
namespace PrivaLor.ViewModels
{
    class ProgrammaViewModel
    {
        public ProgrammaViewModel()
        {
        }
    }
}
