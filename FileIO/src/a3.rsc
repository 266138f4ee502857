newmtl female_skull
Ka 0.81 0.88 0.8
Kd 0.81 0.88 0.8
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2

newmtl female_brain
Ka 0.765 0.6 0.6
Kd 0.765 0.6 0.6
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2

newmtl female_heart
Ka 0.675 0.1 0.1
Kd 0.675 0.1 0.1
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2

newmtl female_liver
Ka 0.45 0.2 0.15
Kd 0.45 0.2 0.15
Ks 0.2 0.2 0.2
Ns 10
d 1
illum 2
