namespace GameMain
{
    /// <summary>
    /// AR避障道具实体
    /// </summary>
    public class ARAvoidingProp : Entity
    {
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            ARAvoidingPropData data = userData as ARAvoidingPropData;
            if (data != null)
            {
                CachedTransform.localScale = data.LocalScale;
            }
        }
    }
}
