/// <summary>
/// Single-method contract for objects that the UI can cancel.
/// </summary>
public interface ICancelableByUI
{
    void Cancel();
}
