/*
 * Base of everything that receives messages (screens, popups, flow controllers). The handlers do
 * nothing here; receivers override the ones they need. The planet selection flags carry bit 1 only
 * when the choice ends the selection (A confirms, B stops), not while the player is browsing.
 */

namespace Relativity
{
    public abstract class Messenger
    {
        public const int SELECT_PLANET_OK = 0;
        public const int SELECT_PLANET_CONFIRM = 1;
        public const int SELECT_PLANET_STOP = 1;


        public virtual void ButtonClicked(int button, Messenger clicker)
        {
        }


        public virtual void SureResult(bool result, int passParam)
        {
        }


        public virtual void PlanetSelected(Planet planet, int selFlags)
        {
        }
    }
}
