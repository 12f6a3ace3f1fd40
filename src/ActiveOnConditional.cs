/// <summary>
/// Sets its game object active when EvaluatesTo is true and inactive otherwise, then returns the
/// base Check result.
/// </summary>
public class ActiveOnConditional : SetOnConditional {
    public override bool Check() {
        base.gameObject.SetActive(this.EvaluatesTo());
        return base.Check();
    }
}
