/// <summary>
/// Pairs a user id with the path of a movie.
/// </summary>
public struct DubCommand {
    public string userId;
    public string moviePath;
}
