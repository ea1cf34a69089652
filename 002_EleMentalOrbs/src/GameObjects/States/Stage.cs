/*
 * Names five stages as enum values, numbered 0 (Initialize) through 4 (GameOver) by declaration
 * order.
 */
namespace EleMental_Orbs.GameObjects.States
{
    public enum Stage
    {
        Initialize,
        Ready,
        Running,
        Fireworks,
        GameOver
    }
}
