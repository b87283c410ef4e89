/// <summary>
/// Picker contract that gets and sets conveyor logistics and answers two capability queries.
/// </summary>
public interface IPicker
{
    bool GetConveyorLogistics(); //Logistics with conveyor
    void SetConveyorLogistics(bool b);

    bool TransportByFootInbetweenSimilarTypes();

    bool CanUseConveyorLogisticsMode();
}
