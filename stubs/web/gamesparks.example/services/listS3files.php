["http://static.example/inshore/images/race_course/bay.png","http://static.example/inshore/images/race_course/bay-blanc-radar.png","http://static.example/inshore/images/race_course/lagoon.png"]
