namespace GameDesign
{
    public class VehicleRecoveryLogicBattle : VehicleRecoveryLogic
    {
    }
}
