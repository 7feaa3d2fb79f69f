/// <summary>
/// Packs a prop's nickname and item id into an object array for instantiation data, and back.
/// </summary>
public class PropData {
    public string nickname;
    public int propItemId = -1;

    public object[] ToArray() {
        return new object[] {nickname, propItemId};
    }

    public static PropData Parse(object[] values) {
        return new PropData {
            nickname = (string) values[0],
            propItemId = (int) values[1]
        };
    }
}
