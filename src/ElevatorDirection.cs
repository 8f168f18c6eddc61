/// <summary>
/// The two ways an elevator can travel, Up or Down.
/// </summary>
public enum ElevatorDirection
{
  Up,
  Down
}
