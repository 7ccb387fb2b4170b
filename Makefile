MCS = mcs -pkg:gtk-sharp-2.0

all: bin/DalvaLio.exe

bin/GtkSourceView.dll: $(wildcard stubs/GtkSourceView/*.cs)
	mkdir -p bin
	$(MCS) -t:library -r:Mono.Cairo -out:$@ $^

bin/DalvaLio.exe: bin/GtkSourceView.dll $(wildcard src/*.cs src/gtk-gui/*.cs) src/dalvalio.lang
	$(MCS) -r:$< -out:$@ $(filter %.cs,$^)
	cp src/dalvalio.lang bin/

bin/Tests.dll: bin/DalvaLio.exe $(wildcard tests/*.cs)
	$(MCS) -t:library -pkg:nunit -r:bin/GtkSourceView.dll -r:$< -out:$@ $(filter %.cs,$^)

test: bin/Tests.dll
	xvfb-run -a nunit-console -nologo -noshadow -noresult $<

.PHONY: all test
