public enum CLICK_STATE {
	UP, DOWN, DISABLED
}

public enum SWITCH_STATE {
	ON, OFF
}
