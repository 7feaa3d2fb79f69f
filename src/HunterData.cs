/// <summary>
/// Hunter spawn data as an object array; Parse reads it by position, so it must keep ToArray's
/// order: nickname, rotation, skin, weapon.
/// </summary>
public class HunterData {
  public string nickname;
  public float rotation;
  public string skin;
  public string weapon;

  public object[] ToArray() {
    return new object[] { nickname, rotation, skin, weapon };
  }

  public static HunterData Parse(object[] values) {
    return new HunterData() {
      nickname = (string)values[0],
      rotation = (float)values[1],
      skin = (string)values[2],
      weapon = (string)values[3],
    };
  }
}
