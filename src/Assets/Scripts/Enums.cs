// cube colours: FIRE..ELEC in Element.cs's order, indexing the cube and path prefab slots
public enum ELEMENT {
	FIRE, WATER, ROCK, CLOUD, EARTH, WOOD, ICE, LAVA, MUD, ASH, GEM, METAL, SAND, SNOW, ELEC,
	NUM_ELEMENT,
	DEFAULT,
	VOID
}

// grid sizes: SIZE_5 = 0 .. SIZE_14 = 9, also the BoardData folder names
public enum BOARD_TYPE {
	SIZE_5, SIZE_6, SIZE_7, SIZE_8, SIZE_9, SIZE_10, SIZE_11, SIZE_12, SIZE_13, SIZE_14
}

// index of CubeScheme's Behavior array
public enum ANIM_STATE {
	IDLE, ACTIVE, CRAZY, CALM
}

// clip ids of the path sprite
public enum PATH_TYPE {
	NODE, END_N, END_S, END_E, END_W, LINE_H, LINE_V, CORNER_NE, CORNER_NW, CORNER_SE, CORNER_SW
}

// AudioManager.bgm slots
public enum BGM {
	MASTER,
	NONE = -1
}

// AudioManager.cubeSfx slots
public enum CUBE_SFX {
	IDLE, EXCITED, HAPPY1, HAPPY2, HAPPY3, HAPPY4, HAPPY5, SAD, SCARED, DISAPPOINTED
}

// AudioManager.sfx slots
public enum SFX {
	HOME_ENTER, HOME_EXIT, HAPPY_MOTION, C_BUTTON_PRESS, C_BUTTON_PRESS1, PAR_BREAK, STAR_1, STAR_2, STAR_3, C_SCORE_LOOP, C_HISCORE_FADE, STAMP
}
