// The item highlight on the HighlightEffect prefab, beside CollectableItemHighlight: its m_mat is the material the highlight copies are drawn with.
public class QuestItemHightlight : ItemHighlightBase {
}
