namespace TalraTecApi.Model
{
    /// <summary>
    /// Reply to a request for another login code.
    /// </summary>
    public class UserReinvite
    {
        public bool Result { get; set; }
    }
}
