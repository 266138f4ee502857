newmtl male_skull
Ka 0.9 0.88 0.8
Kd 0.9 0.88 0.8
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2

newmtl male_brain
Ka 0.85 0.6 0.6
Kd 0.85 0.6 0.6
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2

newmtl male_heart
Ka 0.75 0.1 0.1
Kd 0.75 0.1 0.1
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2

newmtl male_liver
Ka 0.5 0.2 0.15
Kd 0.5 0.2 0.15
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2
