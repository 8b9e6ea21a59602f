/*
 * A cell component that can be damaged; AddDestruction passes the amount on to the owning cell,
 * which holds the Destruction value.
 */
using Carthage.World;

namespace NapalmMorning.World.CellComponents
{
    public abstract class CellComponentDestructible : CellComponent
    {
        public CellComponentDestructible(string identifier)
            :base(identifier)
        { }

        public void AddDestruction(float amount)
        {
            this.cell.AddDestruction(amount);
        }
    }
}
