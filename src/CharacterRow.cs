/*
 * One character's ids, owner username and name, as rows for the character grid.
 */
namespace Pen_Paper_Main;

public class CharacterRow
{
    public int Character_Id { get; set; }
    public int User_Id { get; set; }
    public string Username { get; set; } = "";
    public string Name { get; set; } = "";
}
