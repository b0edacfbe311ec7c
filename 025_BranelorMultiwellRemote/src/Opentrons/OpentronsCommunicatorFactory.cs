/*
 * Creates OpentronsCommunicator instances; both methods are virtual so a subclass assigned to
 * BaseApiCheck.CommunicatorFactory can return another IRestCommunicator.
 */
namespace Branelor.Multiwell.Remote.Opentrons
{
    public class OpentronsCommunicatorFactory
    {
        public virtual IRestCommunicator CreateCommunicator()
        {
            return new OpentronsCommunicator();
        }

        public virtual IRestCommunicator CreateCommunicator(RobotCommunicationInfo robot)
        {
            return new OpentronsCommunicator(robot);
        }
    }
}
