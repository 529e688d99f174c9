namespace JalmeVia.SerializableData {
    // a story level's star count
    public enum StoryLevelStarsType {
        NOT_SOLVED_YET, BRONZE_STAR, SILVER_STAR, GOLD_STAR
    }
}
